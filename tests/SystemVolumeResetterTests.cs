using System.Reflection;
using CoreAudioApi;
using Xunit;

namespace Tests
{
    public class SystemVolumeResetterTests
    {
        [Fact]
        public void ResetterSetsTheDefaultSpeakerToFullVolumeUnmuted()
        {
            AudioEndpointVolume volume = new MMDeviceEnumerator().GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia).AudioEndpointVolume;
            // Starts low and muted so that the reset is observable.
            volume.MasterVolumeLevelScalar = 0.1f;
            volume.Mute = true;

            // Main is private and static, so it is called by reflection with empty arguments.
            typeof(CoreAudioSample.SystemVolumeResetter).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

            Assert.Equal(1.0f, volume.MasterVolumeLevelScalar);
            Assert.False(volume.Mute);
        }
    }
}
