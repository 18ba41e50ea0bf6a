namespace OurMallGame.Services
{
    /// <summary>
    /// What a state change asks for: the state to enter. States with options use a subclass.
    /// </summary>
    public class ChangeStateBaseParameter
    {
        public ChangeStateBaseParameter(MainState state)
        {
            State = state;
        }

        public MainState State { get; private set; }
    }
}
