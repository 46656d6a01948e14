using System;
using System.Collections.Generic;

namespace WaveformDataGenerator.Logic.Models
{
    /// <summary>
    /// The peaks of one channel: per slice of the audio, the highest absolute sample value.
    /// </summary>
    [Serializable]
    public class Channel
    {
        public List<float> Peaks { get; } = new List<float>();
    }
}
