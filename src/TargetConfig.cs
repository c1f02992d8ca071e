/*
 * Extends the interactive object configuration with what a target shows and collides with once it
 * goes off-line: a transition animation, a final image and animation, and idle and final obstacle
 * surfaces. SaveDefault writes a template filled with sample file names. CacheResources turns the
 * configured names into the internal resource fields, and CreateInteractiveObject builds a Target
 * from this config.
 */
using System.Drawing;
using Cavemen.Engine;
using System.Xml.Serialization;

namespace Cavemen
{
	public class TargetConfig : InteractiveObjectConfig
	{
		public string TransitionAnimation = null; // Animation that will appear when the target is "going off-line"
		public string FinalImage = null; // Image that will appear when the target goes off-line.
		public string FinalAnimation = null; // Animation that will appear when the target goes off-line.
		/// <summary>
		/// File names of collision surfaces, loaded by CacheResources through
		/// GetCollisionBitSurface.
		/// </summary>
		public string IdleObstacleSurface = null;
		public string FinalObstacleSurface = null;
		/// <summary>
		/// Filled by CacheResources from the matching name fields; each stays null when its name is
		/// null.
		/// </summary>
		internal AnimationResource cTransitionAnimation = null;
		internal CBitmap cFinalImage = null;
		internal AnimationResource cFinalAnimation = null;
		internal BitSurface cIdleObstacleSurface = null;
		internal BitSurface cFinalObstacleSurface = null;

		public static void SaveDefault( string filename )
		{
			TargetConfig targetConfig = new TargetConfig();

			targetConfig.IdleImage = "Idle.bmp";
			targetConfig.IdleAnimation = "IdleAnim.xml.txt";
			// Zero-size rectangle at the origin.
			targetConfig.DefaultCollisionRectangle = new CRectangle( 0, 0, 0, 0 );
			targetConfig.TransitionAnimation = "TransitionAnimation.xml.txt";
			targetConfig.FinalImage = "FinalImage.bmp";
			targetConfig.FinalAnimation = "FinalAnimation.xml.txt";

			targetConfig.IdleObstacleSurface = "IdleObstacleSurface.bin";
			targetConfig.FinalObstacleSurface = "FinalObstacleSurface.bin";

			SimpleXmlSerializer.Serialize(targetConfig, filename);
		}

		internal override void CacheResources( CResourceManager resourceManager )
		{
			// The inherited fields are handled by the base class before the target-specific names
			// below.
			base.CacheResources( resourceManager );

			if ( TransitionAnimation != null )
			{
				cTransitionAnimation = resourceManager.GetAnimationResource( TransitionAnimation );
			}
			if ( FinalImage != null )
			{
				cFinalImage = resourceManager.GetBitmap( FinalImage );
			}
			if ( FinalAnimation != null )
			{
				cFinalAnimation = resourceManager.GetAnimationResource( FinalAnimation );
			}
			if ( IdleObstacleSurface != null )
			{
				cIdleObstacleSurface = resourceManager.GetCollisionBitSurface( IdleObstacleSurface );
			}
			if ( FinalObstacleSurface != null )
			{
				cFinalObstacleSurface = resourceManager.GetCollisionBitSurface( FinalObstacleSurface );
			}
		}

		/// <summary>
		/// Each call returns a new Target built from this same config instance.
		/// </summary>
		public override InteractiveObject CreateInteractiveObject()
		{
			return new Target( this );
		}
	}
}
