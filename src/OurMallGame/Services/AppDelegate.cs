namespace OurMallGame.Services
{
    /// <summary>
    /// The app's transaction logs: coins, gems, purchases, VIP points and the clock at each start,
    /// pause and return, one CSV file each.
    /// </summary>
    public static class AppDelegate
    {
        public static readonly TransactionFileLog CoinLog = new TransactionFileLog("coin_log.csv");
        public static readonly TransactionFileLog GemLog = new TransactionFileLog("gem_log.csv");
        public static readonly TransactionFileLog PurchaseLog = new TransactionFileLog("purchase_log.csv");
        public static readonly TransactionFileLog VipPointLog = new TransactionFileLog("vip_point_log.csv");
        public static readonly TransactionFileLog TimeLog = new TransactionFileLog("time_log.csv");
    }
}
