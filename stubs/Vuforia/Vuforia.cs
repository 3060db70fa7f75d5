// Stand-in for Vuforia (AR camera): the device camera and the video background keep their settings; nothing is
// captured. Only what ARManager and ARControl name.

namespace Vuforia
{
    /// <summary>
    /// Every camera call here returns true; Init only stores the direction that GetCameraDirection
    /// returns, and Deinit leaves it unchanged.
    /// </summary>
    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public static CameraDevice Instance { get; } = new CameraDevice();
        CameraDirection direction = CameraDirection.CAMERA_DEFAULT;
        bool started;
        public CameraDirection GetCameraDirection() { return direction; }
        public bool Init(CameraDirection cameraDirection) { direction = cameraDirection; return true; }
        public bool Deinit() { return true; }
        public bool Start() { started = true; return true; }
        public bool Stop() { started = false; return true; }
    }

    public abstract class VuforiaRenderer
    {
        public enum VideoBackgroundReflection { DEFAULT, ON, OFF }
        public struct VideoBGCfgData { public VideoBackgroundReflection reflection; }
        sealed class Plain : VuforiaRenderer { }
        public static VuforiaRenderer Instance { get; } = new Plain();
        VideoBGCfgData config;
        public virtual VideoBGCfgData GetVideoBackgroundConfig() { return config; }
        public virtual void SetVideoBackgroundConfig(VideoBGCfgData config) { this.config = config; }
    }
}
