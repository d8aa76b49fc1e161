using System;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The frame-rate cap as saved under the "FrameRateCap" key: whether it is on, and its value.
    /// </summary>
    [Serializable]
    public class DataFPS
    {
        public bool enable;
        public int value;

        public DataFPS(bool enable, int value)
        {
            this.enable = enable;
            this.value = value;
        }
    }
}
