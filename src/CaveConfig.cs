/*
 * Serializable cave settings: the names of an idle image and an idle animation, which
 * CacheResources loads into the internal fields that Cave reads, skipping null names. SaveDefault
 * serializes an instance with both names set.
 */
using System;

namespace Cavemen
{
    [Serializable()]
    public class CaveConfig : WorldObjectConfig
    {
        public string IdleImage = null;
        public string IdleAnimation = null;

        internal Engine.CBitmap cIdleImage = null;
        internal Engine.AnimationResource cIdleAnimation = null;

        public static void SaveDefault(string filename)
        {
            CaveConfig caveConfig = new CaveConfig();
            caveConfig.IdleImage = "Idle.bmp";
            caveConfig.IdleAnimation = "IdleAnim.xml.txt";

            Engine.SimpleXmlSerializer.Serialize(caveConfig, filename);
        }

        internal void CacheResources(CResourceManager resourceManager)
        {
            if (IdleImage != null) {
                cIdleImage = resourceManager.GetBitmap(IdleImage);
            }
            if (IdleAnimation != null) {
                cIdleAnimation = resourceManager.GetAnimationResource(IdleAnimation);
            }
        }
    }
}
