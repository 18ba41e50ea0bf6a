namespace OurMallGame.Services
{
    /// <summary>
    /// Opens the order screen, optionally on a product, category or brand (0 for none).
    /// </summary>
    public class ChangeToOrderStateParameter : ChangeStateBaseParameter
    {
        public ChangeToOrderStateParameter(int productId, int categoryId, int brandId)
            : base(MainState.Order)
        {
            ProductId = productId;
            CategoryId = categoryId;
            BrandId = brandId;
        }

        public int ProductId { get; private set; }
        public int CategoryId { get; private set; }
        public int BrandId { get; private set; }
    }
}
