using System;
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
            serial.Close();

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
