// Stand-in for the Core Audio API wrapper, which reaches Windows' audio endpoint devices
// through COM. It holds one default endpoint in memory, shared by every enumerator in the
// process, and writes each change as one line on standard output.
using System;

namespace CoreAudioApi
{
    public enum EDataFlow
    {
        eRender
    }

    public enum ERole
    {
        eMultimedia
    }

    public class MMDeviceEnumerator
    {
        private static readonly MMDevice _defaultDevice = new MMDevice();

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return _defaultDevice;
        }
    }

    public class MMDevice
    {
        private readonly AudioEndpointVolume _audioEndpointVolume = new AudioEndpointVolume();

        public AudioEndpointVolume AudioEndpointVolume
        {
            get { return _audioEndpointVolume; }
        }
    }

    public class AudioEndpointVolume
    {
        private float _masterVolumeLevelScalar;
        private bool _mute;

        public float MasterVolumeLevelScalar
        {
            get { return _masterVolumeLevelScalar; }
            set
            {
                _masterVolumeLevelScalar = value;
                Console.WriteLine("MasterVolumeLevelScalar " + value);
            }
        }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                Console.WriteLine("Mute " + value);
            }
        }
    }
}
