/*
 * Presents an AVR receiver as a Crestron extension device, driving it through an AVRCS instance
 * that Initialize creates, wires to four feedback callbacks and connects. Digital feedback keeps
 * Connected current and switches stereoMode between two name-to-command tables, rebuilding the
 * surround button list whenever the active table changes. Analog decode-mode feedback turns a
 * numeric code into the label and title text. A "surroundItemSelected" command looks up the chosen
 * name in the active table and sends the matching value through fnModeRC5Command. Because
 * Initialize creates _instance and fills the list, it must run before commands are handled.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using ITcp = Crestron.RAD.Common.Interfaces.ITcp;
using Debug = Janus.Debug.Debug;

namespace Janus.Crestron.Arcam.AVR10Series
{
    public class AVRExtension : AExtensionDevice, ITcp, ISerial
    {




        /// <summary>
        /// Bound to the "titlestate" property; _updateSurroundLabel keeps it equal to the surround
        /// label.
        /// </summary>
        private PropertyValue<string> _titleState;
        private PropertyValue<string> _deviceIcon;
        private PropertyValue<string> _surroundButtonsLabel;


        /// <summary>
        /// Surround buttons shown in the UI, holding one "Name" item per key of whichever mode
        /// table is active.
        /// </summary>
        private ObjectList _surroundModes;

        private ClassDefinition _surroundclassDefinition;

        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(AVRCS).FullName);
        public AVRCS _instance;
        /// <summary>
        /// Set to true in Initialize and read only to pick the icon name.
        /// </summary>
        private bool _deviceState;


        private readonly AvailableValuesAttribute
            SURROUND_MODES = new AvailableValuesAttribute(
                "^surround1", "^surround2", "^surround3", "^surround4", "^surround5", "^surround6", "^surround7",
                "^surround8", "^surround9", "^surround10", "^surround11", "^surround12", "^surround13");



        protected Dictionary<VideoConnections, UInt16> sourceLookup =
            new Dictionary<VideoConnections, UInt16>();

        /// <summary>
        /// Key is the button name shown in the list; value is the argument passed to
        /// fnModeRC5Command. This dictionary and MultiChanModes start empty and are filled only by
        /// an override of setSurroundModes.
        /// </summary>
        protected Dictionary<string, string> stereoModes =
            new Dictionary<string, string>();

        protected Dictionary<string, string> MultiChanModes =
          new Dictionary<string, string>();



        /// <summary>
        /// Explicit ITcp member that hands back the base class Port.
        /// </summary>
        int ITcp.Port { get { return base.Port; } }




        private Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        /// <summary>
        /// Registers the three string properties and the list with its item class; none of them
        /// gets a value until Initialize.
        /// </summary>
        protected AVRExtension()
        {
            _titleState = CreateProperty<string>(new PropertyDefinition("titlestate", "titlestate", DevicePropertyType.Object));

            _deviceIcon = CreateProperty<string>(new PropertyDefinition("deviceicon", "deviceicon", DevicePropertyType.Object));

            _surroundButtonsLabel = CreateProperty<string>(new PropertyDefinition("surroundButtonsLabel", "surroundButtonsLabel", DevicePropertyType.Object));
            // Each list item has one property, "Name", which is the only field UpdateSurroundModes
            // fills.
            _surroundclassDefinition = CreateClassDefinition("item");
            _surroundclassDefinition.AddProperty(new PropertyDefinition("Name",
                                                                                     "Name",
                                                                                     DevicePropertyType.Object));

            _surroundModes = CreateList(new PropertyDefinition("surroundButtonSource",
                                                                             "surroundButtonSource",
                                                                             DevicePropertyType.ArrayList,
                                                                             _surroundclassDefinition));
            _properties["titlestate"] = _titleState;
            _properties["deviceicon"] = _deviceIcon;
            _properties["surroundButtonsLabel"] = _surroundButtonsLabel;



        }
        /// <summary>
        /// Selects the active table; starting at true means the first list is built from
        /// stereoModes, and the feedback handlers change it only on a real switch.
        /// </summary>
        bool stereoMode = true;
        /// <summary>
        /// Override point for derived classes. Initialize calls it just before the first
        /// UpdateSurroundModes, so filling stereoModes and MultiChanModes here is what gives the
        /// list any buttons.
        /// </summary>
        public virtual void setSurroundModes()
        {

        }

        /// <summary>
        /// Disposes the base first, then the AVRCS instance if Initialize ever created one.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DBG.d("HOME Dispose");
            CrestronConsole.PrintLine("DisposeARCAM " + this.GetHashCode().ToString("X8"));
            if (_instance != null)
            {
                _instance.Dispose();
            }
        }
        public void Initialize(IPAddress ipAddress, int port)
        {
            Log("Rad Driver: Initialize Enter ~.");

            CrestronConsole.PrintLine("InitializeARCAM " + this.GetHashCode().ToString("X8"));

            // Reset all UI properties before the new instance starts reporting feedback.
            _deviceState = true;
            _titleState.Value = "";
            _deviceIcon.Value = _deviceState ? "icRemoteRegular" : "icRemoteRegular";
            _surroundButtonsLabel.Value = "";
            _instance = new AVRCS();
            // The callbacks are assigned before the connection is created.
            _instance.DigitalOutCallbackFn = digitalFeedbackProc;
            _instance.AnalogOutCallbackFn = analogFeedbackProc;
            _instance.StrOutCallbackFn = stringFeedbackProc;
            _instance.StrOutArrayCallbackFn = stringArrayProc;

            setSurroundModes();
            UpdateSurroundModes(stereoModes);
            _instance.limitPoll = 2;

            // Opens the connection to the given address on port 50000.
            _instance.CreateTCPConnection(ipAddress.ToString(), 50000);
            // Publishes the property values set above.
            Commit();
        }


        /// <summary>
        /// Replaces the list contents with one item per dictionary key, in enumeration order; the
        /// values are not shown. For example, keys "Stereo" and "Direct" give two buttons, and an
        /// empty dictionary gives an empty list.
        /// </summary>
        private void UpdateSurroundModes(Dictionary<string, string> surroundModes)
        {
            _surroundModes.Clear();
            foreach (var item in surroundModes)
            {
                var newObj = CreateObject(_surroundclassDefinition);
                newObj.GetValue<string>("Name").Value = item.Key;
                _surroundModes.AddObject(newObj);
            }
            Commit();
        }

        /// <summary>
        /// Handles only "surroundItemSelected", where parameters[0] is the button name. Unknown
        /// commands are logged, yet Commit still runs and Success is still returned.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            switch (command)
            {
                case "surroundItemSelected":
                    {
                        DBG.d("surroundItemSelected" + parameters[0]);
                        setSurroundSoundmode(parameters[0]);
                        break;
                    }
                default:
                    {
                        ErrorLog.Warn("AVRExtension: Unhandled command: " + command);
                        break;
                    }
            }
            Commit();

            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Property writes from the host are accepted and reported as successful without changing
        /// any state.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {

            Commit();
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Looks the name up in the table matching stereoMode. A missing key throws
        /// KeyNotFoundException, which is caught and logged, so nothing is sent. For example, with
        /// stereoMode true, a name that exists only in MultiChanModes just logs "Invalid
        /// stereoModes".
        /// </summary>
        private void setSurroundSoundmode(string name)
        {

            if (stereoMode)
            {
                try
                {
                    _instance.fnModeRC5Command(1, stereoModes[name]);
                }
                catch
                {
                    DBG.e("Invalid stereoModes : " + name);
                }
            }
            else
            {
                try
                {
                    _instance.fnModeRC5Command(1, MultiChanModes[name]);
                }
                catch
                {
                    DBG.e("Invalid MultiChanModes : " + name);
                }
            }
        }

        /// <summary>
        /// CONNECTED maps the value directly to Connected, where 1 is true and anything else
        /// is false.
        /// </summary>
        private void digitalFeedbackProc(UInt16 type, UInt16 value)
        {
            switch (type)
            {
                case (UInt16)AVRCS.DigitalJoin.CONNECTED:
                {
                    if (value == 1)
                        Connected = true;
                    else
                        Connected = false;
                    break;
                }
                // Only a value of 1 causes a switch, and only when the other table is active. A 0
                // is ignored, so the mode changes only when the opposite join reports 1, and the
                // list is not rebuilt again while the mode stays the same.
                case (UInt16)AVRCS.DigitalJoin.ZONE1_IS_STEREO:
                    {
                        if (value == 1)
                        {
                            if (!stereoMode)
                            {
                                stereoMode = true;
                                UpdateSurroundModes(stereoModes);
                            }
                        }
                        break;
                    }
                case (UInt16)AVRCS.DigitalJoin.ZONE1_IS_MULTI_CHAN:
                    {
                        if (value == 1)
                        {
                            if (stereoMode)
                            {
                                stereoMode = false;
                                UpdateSurroundModes(MultiChanModes);
                            }
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Each decode-mode join updates the label only while its table is active, so a report from
        /// the inactive mode cannot overwrite the current label.
        /// </summary>
        private void analogFeedbackProc(UInt16 type, UInt16 value)
        {
            switch (type)
            {
                case (UInt16)AVRCS.AnalogJoin.DECODE_MODE_STEREO:
                {
                    if (stereoMode)
                    {
                        DBG.d("analogFeedbackProc :: Stereo");
                        _updateSurroundLabel(value);
                    }
                    break;
                }
                case (UInt16)AVRCS.AnalogJoin.DECODE_MODE_MULTI_CHANNEL:
                {
                    if (!stereoMode)
                    {
                        DBG.d("analogFeedbackProc :: Multi Channel");
                        _updateSurroundLabel(value);
                    }
                    break;
                }
            }
        }

        private void stringFeedbackProc(UInt16 type, SimplSharpString value)
        {

        }
        private void stringArrayProc(UInt16 type, UInt16 idx, SimplSharpString value)
        {
        }

        /// <summary>
        /// Maps decode codes to display text. Codes with no case, such as 0, 10 or anything above
        /// 13, leave the previous label in place, but the title is still copied from it and
        /// committed. For example, a value of 3 sets both the label and the title to "Dolby
        /// Surround".
        /// </summary>
        private void _updateSurroundLabel(UInt16 value)
        {
            

            DBG.d("_updateSurroundLabel Value :: " + value);
            switch (value)
            {
                case 1:
                    _surroundButtonsLabel.Value = "Stereo";
                    break;
                case 2:
                    _surroundButtonsLabel.Value = "Multi-Channel";
                    break;
                case 7:
                    _surroundButtonsLabel.Value = "DTS Neural:X";
                    break;
                case 3:
                    _surroundButtonsLabel.Value = "Dolby Surround";
                    break;
                case 4:
                    _surroundButtonsLabel.Value = "Neo:6 Cinema";
                    break;
                case 5:
                    _surroundButtonsLabel.Value = "Neo:6 Music";
                    break;
                case 6:
                    _surroundButtonsLabel.Value = "5/7 Channel Stereo";
                    break;
                case 8:
                    _surroundButtonsLabel.Value = "Reserved";
                    break;
                case 9:
                    _surroundButtonsLabel.Value = "DTS Virtual:X";
                    break;
                case 11:
                    _surroundButtonsLabel.Value = "Auro Native";
                    break;
                case 12:
                    _surroundButtonsLabel.Value = "Auro-Matic 3D";
                    break;
                case 13:
                    _surroundButtonsLabel.Value = "Auro-2D";
                    break;
            }
            _titleState.Value = _surroundButtonsLabel.Value;
            DBG.d("_surroundButtonsLabel.Value :: " );

            Commit();
        }
    }
}
