using System;
using System.IO;
using QUATEVOProtocol;
using WxCommunication;
using Xunit;

namespace QUATEVOTests
{
	/// <summary>
	/// The sensor messages through QUATEVODriver and the virtual sensor, and the configuration file
	/// the virtual sensor, backup and restore keep.
	/// </summary>
	public class ProtocolTests : ProgramTest
	{
		[Fact]
		public void VirtualSensorAnswersTheConnectMessagesAndKeepsASetValue()
		{
			// As CommunicationForm connects: it opens the .vsf (here one of an Extended sensor, in a
			// driver that knows no firmware yet) as a Virtual port, then sends X5, S0, S01 and SN0;
			// the monitor pings with XC.
			QUATEVODriver._firmwareVersion = null;
			string file = TempFile(".vsf");
			new SS200SensorConfig().SaveConfigToFile(file);
			File.WriteAllText(file, File.ReadAllText(file).Replace("SensorEdition=Standard", "SensorEdition=Extended"));
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.Virtual);
			settings._portName = file;
			Assert.Equal(1, QUATEVODriver.OpenPort(settings));
			Assert.True(new X5_StopPushMsg().Communicate());
			S0_GetConfigSettingsMsg s0 = new S0_GetConfigSettingsMsg();
			Assert.True(s0.Communicate());
			Assert.Equal("0000", s0.MultiDropID);
			S01_GetConfigSettingsMsg s01 = new S01_GetConfigSettingsMsg();
			Assert.True(s01.Communicate());
			Assert.Equal("English", s01.Units);
			Assert.Equal(PushSettings.PushPort.port1, s01.PushSettingsControl[3].OutputPort);
			SN0_GetADAlgorithmParametersMsg sn0 = new SN0_GetADAlgorithmParametersMsg();
			Assert.True(sn0.Communicate());
			Assert.Equal(100, sn0.GetSensorSetupInfo()._distanceToStopBar);
			XC_StopPushMsg xc = new XC_StopPushMsg();
			Assert.True(xc.Communicate());
			Assert.Equal(0, xc.PushStopped);

			// Read-modify-write, as the settings and restore screens change one field; saved to
			// flash, the sensor stays Extended.
			S11_SetConfigSettingsMsg s11 = new S11_SetConfigSettingsMsg(s01.ResponsePacket.Payload);
			s11.Units = "Metric";
			Assert.True(s11.Communicate());
			Assert.Equal("Success", s11.Response);
			Assert.True(s01.Communicate());
			Assert.Equal("Metric", s01.Units);
			Assert.True(new SE_SaveToFlashMsg().Communicate());
			Assert.Contains("SensorEdition=Extended", File.ReadAllLines(file));
		}

		[Fact]
		public void SavedCategoriesLoadBackAndTheOthersAreMissing()
		{
			string file = TempFile(".ssc");
			SS200SensorConfig config = new SS200SensorConfig();
			config._location = "Main St";
			config._trackerMinExtension = 0.5;
			config._motionThresholds2[59] = 7;
			config._channels[5].Type = SS200SensorConfig.ChannelType.priority;
			config._channels[5].Alerts[2].Zones[3].MaxETA = 12.5f;
			config._pushSettings[1] = new PushSettings('X', '2', PushSettings.PushPort.port2, true, false);
			config.Categories = new bool[] { true, false, true, true, false };
			config.SaveConfigToFile(file);
			SS200SensorConfig loaded = new SS200SensorConfig(file);

			Assert.Equal(new bool[] { true, false, true, true, false }, loaded._restoreCategories);
			Assert.True(loaded._supportedVersion);
			Assert.Equal("Main St", loaded._location);
			Assert.Equal(0.5, loaded._trackerMinExtension);
			Assert.Equal(7, loaded._motionThresholds2[59]);
			Assert.Equal(SS200SensorConfig.ChannelType.priority, loaded._channels[5].Type);
			Assert.Equal(12.5f, loaded._channels[5].Alerts[2].Zones[3].MaxETA);
			Assert.Equal(PushSettings.PushPort.port1, loaded._pushSettings[1].OutputPort);
		}

		[Fact]
		public void VersionReplyGivesTheDspFieldsAfterItsTag()
		{
			SA_ConfigReservedMsg sa = new SA_ConfigReservedMsg();
			sa.ResponsePacket.Payload = System.Text.Encoding.ASCII.GetBytes("DSP      3.14.09-E05.21.S FPGA  1.07");
			Assert.Equal(new[] { "3", "14", "09", "05", "21", "S" }, new[] { sa.DSPMainVer, sa.DSPsFPGA, sa.DSPYear, sa.DSPMonth, sa.DSPDay, sa.DSPType });
		}

		[Fact]
		public void AMissingConfigFileThrowsCouldNotFind()
		{
			// BackupRestoreForm tells "Cannot find the specified file." by this text.
			Exception e = Assert.ThrowsAny<Exception>(() => new SS200SensorConfig(TempFile(".ssc")));
			Assert.Contains("Could not find", e.Message);
		}
	}
}
