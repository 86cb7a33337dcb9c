using System;
using System.IO;
using ComPorts;
using LogListCommon;
using LogListInterfaces;
using MeltaNor;
using Xunit;

namespace Brisavio.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, where a fault would slip past the job tests
    /// </summary>
    public class RuleTests
    {
        static ComPort Device()
        {
            return new ComPort(ElladorDeviceType.DEVICE_NONE, "127.0.0.1", Harness.StartDevice());
        }

        [Fact]
        public void RecordsComeNewestFirstWrappingAtEntries()
        {
            ComPort serial = Device();
            WarmList warmup = new WarmList(new LogData());
            warmup.LoadLogHeader(serial);
            while (warmup.CountRead < warmup.Count)
                warmup.LoadRecordHeader(serial);
            LogListInterface kV = MakeLogs.MakeLogList.Make(new LogData(), LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE);
            kV.LoadLogHeader(serial);
            serial.Close();

            // where a field's word lies: the time and the power on time fields take two words each, the extra words bit none
            Assert.Equal(4, warmup.GetRecordOffset(0x100));   // power %: after date, time, kV and mA
            Assert.Equal(3, kV.GetRecordOffset(0x200));       // scale units: after date, time and Hz

            // the log holds 3 of 4 entries from slot 3: slots 3, 0 and 1, the newest in slot 1
            Assert.Equal(new ushort[] { 3, 2, 1 }, Array.ConvertAll(warmup.Records, r => (ushort)(r.data[0] & 0x1F)));
        }

        [Fact]
        public void ParameterRules()
        {
            ComPort serial = Device();
            ParamList parameters = new LogData().ParameterList;
            Assert.False(parameters.ReadQueryFromLine(serial, MessageKey.FromProgram(999)));   // refused: ?P999(\rUnknown)\r
            Assert.Equal(0, parameters.CountRead);
            Assert.True(parameters.ReadQueryFromLine(serial, MessageKey.FromProgram(929)));
            Assert.True(parameters.ReadQueryFromLine(serial, MessageKey.FromProgram(881)));
            Assert.True(parameters.ReadQueryFromLine(serial, MessageKey.FromProgram(929)));
            serial.Close();

            parameters.SortLines();
            Assert.Equal(2, parameters.CountRead);
            Assert.Equal(MessageKey.FromProgram(881), parameters.Records[0].data[0]);
            Assert.Equal(MessageKey.FromProgram(929), parameters.Records[1].data[0]);

            // a device that has no line format (program 929) answers in the old form, in whole numbers
            string oldDevice = Path.GetTempFileName();
            File.WriteAllText(oldDevice, "device 3 456\n?V 50\n");
            serial = new ComPort(ElladorDeviceType.DEVICE_NONE, "127.0.0.1", new ElladorDevice.Device(oldDevice).Listen(0));
            parameters = new LogData().ParameterList;
            Assert.True(parameters.ReadQueryFromLine(serial, MessageKey.FromChar('V')));
            serial.Close();
            Assert.Equal(50, parameters.Records[0].data[1]);
        }

        [Fact]
        public void DamagedLogHeaderIsRefused()
        {
            WarmList warmup = new WarmList(new LogData());
            Exception e = Assert.Throws<Exception>(() => warmup.ReadFileLogHeader(null, "&W,4,3,3,3378,13532"));
            Assert.Equal("Bad Log specification checksum", e.Message);
            Assert.True(warmup.ReadFileLogHeader(null, "&W,4,3,3,3378,13531"));
        }
    }
}
