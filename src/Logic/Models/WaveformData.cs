using System;
using System.Collections.Generic;

namespace WaveformDataGenerator.Logic.Models
{
    /// <summary>
    /// The peaks of an audio file, one entry per channel in channel order. Serializable, since
    /// Program writes it with a BinaryFormatter.
    /// </summary>
    [Serializable]
    public class WaveformData
    {
        public List<Channel> Channels { get; } = new List<Channel>();
    }
}
