using System;

namespace EvdaFen.WebService
{
	/// <summary>
	/// One stage of a launch. The same instance is reused when the stage runs again, so a caller
	/// polling it sees the rerun.
	/// </summary>
	public abstract class BundleUpdateServiceStageProgress : IStateAndProgress
	{
		private long diskSpaceRequired;

		public ProgressState State { get; private set; }

		public float Progress { get; internal set; }

		public BundleErrorType ErrorType { get; private set; }

		public Exception Exception { get; private set; }

		public string GetErrorMessage()
		{
			return Exception != null ? Exception.Message : string.Empty;
		}

		public long GetDiskSpaceRequired()
		{
			return diskSpaceRequired;
		}

		internal void Begin(ProgressState state)
		{
			Exception = null;
			ErrorType = BundleErrorType.None;
			diskSpaceRequired = 0;
			Progress = 0f;
			State = state;
		}

		internal void Fail(BundleErrorType errorType, Exception exception, long diskSpaceRequired = 0)
		{
			this.diskSpaceRequired = diskSpaceRequired;
			Exception = exception;
			ErrorType = errorType;
			State = ProgressState.Error;
		}

		internal void Complete()
		{
			Progress = 1f;
			State = ProgressState.Complete;
		}
	}
}
