namespace Crestron.RAD.Drivers.AVReceivers
{
    /// <summary>
    /// The surround-mode extension the host loads: each name that the surround label shows, mapped to
    /// its decode-mode key, in the table for 2-channel input and in the one for multichannel input.
    /// </summary>
    public class AVRExtension : Janus.Crestron.Arcam.AVR10Series.AVRExtension
    {
        public override void setSurroundModes()
        {
            stereoModes["Stereo"] = "DECODE_MODE_STEREO";
            stereoModes["Dolby Surround"] = "DECODE_MODE_DOLBY_SURROUND";
            stereoModes["Neo:6 Cinema"] = "DECODE_MODE_NEO_6_CINEMA";
            stereoModes["Neo:6 Music"] = "DECODE_MODE_NEO_6_MUSIC";
            stereoModes["5/7 Channel Stereo"] = "DECODE_MODE_5_7_CH_STEREO";
            stereoModes["DTS Neural:X"] = "DECODE_MODE_DTS_NEURAL_X";
            stereoModes["DTS Virtual:X"] = "DECODE_MODE_DTS_VIRTUAL_X";
            stereoModes["Auro-Matic 3D"] = "DECODE_MODE_AURO_MATIC_3D";

            MultiChanModes["Stereo"] = "DECODE_MODE_STEREO";
            MultiChanModes["Multi-Channel"] = "DECODE_MODE_MULTI_CHANNEL";
            MultiChanModes["Dolby Surround"] = "DECODE_MODE_DOLBY_SURROUND";
            MultiChanModes["DTS Neural:X"] = "DECODE_MODE_DTS_NEURAL_X";
            MultiChanModes["DTS Virtual:X"] = "DECODE_MODE_DTS_VIRTUAL_X";
            MultiChanModes["Auro Native"] = "DECODE_MODE_AURO_NATIVE";
            MultiChanModes["Auro-2D"] = "DECODE_MODE_AURO_MATIC";
        }
    }
}
