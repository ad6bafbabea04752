// Stands in for the Windows Runtime: Windows.ApplicationModel.Activation.
namespace Windows.ApplicationModel.Activation
{
    public enum ApplicationExecutionState
    {
        NotRunning,
        Running,
        Suspended,
        Terminated,
        ClosedByUser,
    }

    /// <summary>
    /// Lacks Kind, TileId and SplashScreen of the Windows Runtime class.
    /// </summary>
    public sealed class LaunchActivatedEventArgs
    {
        internal LaunchActivatedEventArgs(ApplicationExecutionState previousExecutionState, string arguments)
        {
            PreviousExecutionState = previousExecutionState;
            Arguments = arguments;
        }

        public ApplicationExecutionState PreviousExecutionState { get; }

        public string Arguments { get; }
    }
}
