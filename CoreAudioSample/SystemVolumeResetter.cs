/*
 * Sets the default multimedia playback device to full volume and unmutes it, then exits without
 * opening any window.
 */
namespace CoreAudioSample
{
    using System.Windows.Forms;
	using CoreAudioApi;

    public class SystemVolumeResetter
   {
        static void Main(string[] args)
        {
			Application.EnableVisualStyles();

            MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
            MMDevice defaultDevice = DevEnum.GetDefaultAudioEndpoint(CoreAudioApi.EDataFlow.eRender, CoreAudioApi.ERole.eMultimedia);
            // The scalar level runs from 0.0 to 1.0, so 1.00 is maximum volume.
            defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar = 1.00f;
            defaultDevice.AudioEndpointVolume.Mute = false;
        }
   }
}
