// Stand-in for the Kinect-style body sensor (a device that is not here): the 25 joints it tracks and a
// pinhole projection of camera-space points (metres) onto its 1920 x 1080 colour image. It makes no frames:
// the caller builds them from its JointList.
using CYTELOR.Entity;
using CYTELOR.Interface;

namespace BodyDevice
{
    public class KinectBodyDevice : IBodyDevice
    {
        private const float FocalLength = 1060f;

        private static readonly string[] _jointNames =
        {
            "SpineBase", "SpineMid", "Neck", "Head", "ShoulderLeft", "ElbowLeft", "WristLeft", "HandLeft",
            "ShoulderRight", "ElbowRight", "WristRight", "HandRight", "HipLeft", "KneeLeft", "AnkleLeft", "FootLeft",
            "HipRight", "KneeRight", "AnkleRight", "FootRight", "SpineShoulder", "HandTipLeft", "ThumbLeft",
            "HandTipRight", "ThumbRight"
        };

        public BodyJointList JointList { get; } = new BodyJointList();

        public int PixelWidth
        {
            get { return 1920; }
        }

        public int PixelHeight
        {
            get { return 1080; }
        }

        public KinectBodyDevice()
        {
            foreach (var jointName in _jointNames)
            {
                JointList.Add(new BodyJoint { Name = jointName });
            }
        }

        /// <summary>
        /// Colour image pixel of a camera-space point (Z is the depth); the colour point has Z = 0
        /// </summary>
        public BodyJointPosition MapCameraPointToColorSpace(BodyJointPosition cameraPoint)
        {
            return new BodyJointPosition
            {
                X = PixelWidth / 2f + FocalLength * cameraPoint.X / cameraPoint.Z,
                Y = PixelHeight / 2f - FocalLength * cameraPoint.Y / cameraPoint.Z
            };
        }
    }
}
