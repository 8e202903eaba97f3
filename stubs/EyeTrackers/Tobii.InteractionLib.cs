// Stand-in for Tobii.InteractionLib: gaze points (display pixels) come from the gaze file while EYEMOT_TOBII_DEVICE is set
using System;
using System.Threading;

namespace Tobii.InteractionLib
{
    public enum FieldOfUse { Interactive = 1, Analytical = 2 }

    public struct GazePointData
    {
        public float x, y;
    }

    public interface IInteractionLib : IDisposable
    {
        event Action<GazePointData> GazePointDataEvent;
        void CoordinateTransformAddOrUpdateDisplayArea(float widthMm, float heightMm, float virtualWidth, float virtualHeight, float originX, float originY, string displayId);
        void CoordinateTransformSetOriginOffset(float x, float y);
        void WaitForDeviceConnection();
        void WaitAndUpdate(int timeoutMs);
    }

    public static class InteractionLibFactory
    {
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse) => new Lib();

        class Lib : IInteractionLib
        {
            readonly EyeTrackers.GazeFile gaze = new EyeTrackers.GazeFile();
            float offsetX, offsetY;
            public event Action<GazePointData> GazePointDataEvent;

            /// <summary>
            /// Ignored here, so points keep the gaze file's pixels and only the origin offset is
            /// taken off; Tobii's library maps gaze onto the display area it is given.
            /// </summary>
            public void CoordinateTransformAddOrUpdateDisplayArea(float widthMm, float heightMm, float virtualWidth, float virtualHeight, float originX, float originY, string displayId) { }
            public void CoordinateTransformSetOriginOffset(float x, float y) { offsetX = x; offsetY = y; }

            // デバイスが繋がるまで待つ
            public void WaitForDeviceConnection()
            {
                while (StreamEngine.Interop.Name == null) Thread.Sleep(1000);
            }

            // 1 回の更新で 1 サンプルを届ける; 無ければ少し待つ
            public void WaitAndUpdate(int timeoutMs)
            {
                if (gaze.Next(out float x, out float y))
                    GazePointDataEvent?.Invoke(new GazePointData { x = x - offsetX, y = y - offsetY });
                else
                    Thread.Sleep(Math.Min(timeoutMs, 10));
            }

            public void Dispose() => GazePointDataEvent = null;
        }
    }
}
