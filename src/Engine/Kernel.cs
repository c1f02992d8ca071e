/*
 * Runs a game loop that a subclass fills in through Begin, Update and End. Run calls Begin once,
 * then calls Update repeatedly with the timer's elapsed value as seconds until Terminate sets the
 * flag, then calls End. Along the way it keeps a frame rate averaged over windows of at least
 * FramerateAveragingTime seconds. Static helpers resolve files relative to the executing
 * assembly's directory.
 */
using System;
using System.Reflection;
using System.IO;

namespace Cavemen.Engine {
  /// <summary>
  /// An implementation of the concept of a Game Loop. Forms the basis of the main
  /// game loop for your game or application
  /// </summary>
  public abstract class Kernel {
    // Core Service
    protected Timer timer = null;

    // State of the Game Loop: 'true' to end the loop
    protected bool terminate = false;

    // Amount of time to wait between calculating framerates
    protected float frAveragingTime = 0.2f;  // 200ms

    // Holds the last average framerate per second
    private float frLastFramerate = 0;

    // Number of frames since the last measurement
    private int   frNumFrames = 0;

    // Number of elapsed seconds since the last measurement
    private float frTimeElapsed = 0;

    public float Framerate {
      get { return frLastFramerate; }
    }

    public float FramerateAveragingTime {
      get { return frAveragingTime; }
      set { frAveragingTime=value; }
    }

    public bool IsTerminating {
      get { return terminate; }
    }

    /// <summary>
    /// Returns the directory of the executing assembly.
    /// </summary>
    /// <returns>The directory of the executing assembly.</returns>
    public static string GetRootDirectory() {
      string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;

      // For local assemblies CodeBase is a file URI, and converting it through Uri gives a local
      // path with escapes such as %20 decoded. Other values go to GetDirectoryName unchanged.
      int i = codeBase.IndexOf("file:///");
      if(codeBase.Length > 8  && i != -1) {
        // If CodeBase, then use file location
        codeBase = new Uri(codeBase).LocalPath;
      }

      return Path.GetDirectoryName(codeBase);
    }

    /// <summary>
    /// Returns the full path for the given filename. Loads it from the rrentFolder. Use this if
    /// you need to load a file from disk and don't care about its absolute path.
    /// </summary>
    /// <param name="filename">filename (no absolute path)</param>
    /// <returns>filename including its current directory</returns>
    public static string GetFullPath( string filename ) {
      // Backslashes become the platform separator, so callers can write relative paths in one
      // style.
      return Path.Combine( GetRootDirectory(), filename.Replace('\\', Path.DirectorySeparatorChar) );
    }

    public Kernel() {
      timer = new Timer();
      terminate = false;
    }

    // Pure virtual functions
    protected abstract void Begin();
    protected abstract void Update(float dt);
    protected abstract void End();

    public virtual void Run() {
      Begin();       // Beginning of Game

      timer.Reset();  // Starts up the timer
      while(!terminate) {
        // Compute the time (in seconds) since the last call to 'GetElapsedTime()'
        float dt = (float)timer.GetElapsedTime();

        Update(dt);

        // Do some FPS calculation
        frNumFrames++;
        frTimeElapsed += dt;

        // Example: with the default 0.2 s window and frames of 0.08 s, three frames bring the
        // total to 0.24. That gives about 3/0.24 = 12.5 fps, and both counters restart.
        if(frTimeElapsed >= frAveragingTime) {
          frLastFramerate = frNumFrames / frTimeElapsed;
          frTimeElapsed = 0;
          frNumFrames = 0;
        }
      }

      End();         // Ending of Game
    }

    /// <summary>
    /// Only sets the flag. The loop sees it after the current Update returns, and End still runs.
    /// </summary>
    public void Terminate() {
      terminate = true;
    }


  }

}
