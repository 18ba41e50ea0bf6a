using System;

using EvdaFen.Threading;

public class UnityAutoProfiler:IDisposable
{
    bool profile;
    System.String SamplerName = System.String.Empty;

    /// <summary>
    /// Instances of UnityAutoProfiler must be wrapped in using(new UnityAutoProfiler(String))
    /// to enable profiling. This is the constructor that you use.
    /// </summary>
    /// <param name="Name">The sample that you want Unity to show you.</param>
    /// <param name="profile">The switch for turning profiler samples on/off</param>
    public UnityAutoProfiler(string Name, bool profile = true)
    {
        
        // The prefix groups these samples in the profiler. Use the instance in a using block so
        // Dispose ends the sample.
        SamplerName = "UAP:" + Name;
        this.profile = profile;
        try
        {
            if(profile)
            	GameController.Instance.StartProfile (SamplerName);
        } catch (Exception ){
			//// Suppress....

		}
        try
        {
             // Unity's profiler may only be called from the main thread; other threads only get
             // the GameController profile.
             if (ThreadService.IsMainThread)
             if(profile)
                UnityEngine.Profiling.Profiler.BeginSample(SamplerName);
        }
        catch(Exception ){
			//// Suppress...
		}
        
    }

    void IDisposable.Dispose()
    {
       	// Ends in the reverse order of the constructor so nested samples close properly.
       	// Exceptions are swallowed so profiling never breaks the wrapped code.
       	try {
             if (ThreadService.IsMainThread)
                 if(profile)
                 UnityEngine.Profiling.Profiler.EndSample ();
		}
        catch(Exception){
			//// suppress.
		}

        
        try {
            if (profile )
            	GameController.Instance.EndProfile (SamplerName);
		}
		catch(Exception){
			//// Suppress...
		}

    }
}
