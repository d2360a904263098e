/*
 * Runs the Modbus master against a SlaveSK3 serving on the other end of a socat line. The fixture
 * is built once for the class and shared by its tests. Each test gets a new master that opens the
 * line in its constructor and closes it in Dispose.
 */
extern alias stanowisko;

using BrameRio.Helpers;
using BrameRio.Model;
using stanowisko::SK3;
using System;
using Xunit;

namespace BrameRio.Tests
{
    /// <summary>
    /// The SK3 stand-in at Modbus address 1 on one end of a serial line.
    /// </summary>
    public sealed class StanowiskoSK3 : IDisposable
    {
        private readonly SlaveSK3 sterownik;

        public StanowiskoSK3()
        {
            // Linia's initializer runs before this body, so the line end already exists.
            sterownik = new SlaveSK3(Linia.KoniecA, Adres, 9600);
            sterownik.Start();
        }

        public const byte Adres = 1;

        public LiniaSzeregowa Linia { get; } = new LiniaSzeregowa();

        public void Dispose()
        {
            // The slave's port is closed before the line is taken down.
            sterownik.Stop();
            Linia.Dispose();
        }
    }

    /// <summary>
    /// The Modbus master against the SK3 stand-in, as SterownikSK3 uses it.
    /// </summary>
    public sealed class ModbusTests : IClassFixture<StanowiskoSK3>, IDisposable
    {
        private readonly StanowiskoSK3 stanowisko;
        private readonly Modbus modbus = new Modbus();

        public ModbusTests(StanowiskoSK3 stanowisko)
        {
            this.stanowisko = stanowisko;
            Assert.Equal(ModbusResult.OK, modbus.OtworzPolaczenie(stanowisko.Linia.KoniecB, 9600));
        }

        public void Dispose()
        {
            modbus.ZakonczPolaczenie();
        }

        [Fact]
        public void PolaczenieRozpoznajeSK3()
        {
            int serverId;
            Assert.Equal(ModbusResult.OK, modbus.ReportServerID(StanowiskoSK3.Adres, out serverId));
            Assert.Equal(Constants.SK3ID, serverId);
        }

        [Fact]
        public void ZapisaneRejestryWracajaWJednymOdczycie()
        {
            // Registers 13 to 16 start at 70, 65, 60 and 55, so reading back 71, 66, 61 and 56
            // shows that the writes took effect.
            ushort[] progi = { 71, 66, 61, 56 };
            for (int i = 0; i < progi.Length; i++)
                Assert.Equal(ModbusResult.OK, modbus.WriteSingleRegister(StanowiskoSK3.Adres, (ushort)(13 + i), progi[i]));

            ushort[] rejestry = new ushort[4];
            Assert.Equal(ModbusResult.OK, modbus.ReadHoldingRegisters(StanowiskoSK3.Adres, 13, 4, ref rejestry));
            Assert.Equal(progi, rejestry);
        }

        [Fact]
        public void BledyPortuIZapytania()
        {
            ushort[] rejestry = new ushort[1];
            Assert.Equal(ModbusResult.PortNieJestOtwarty, new Modbus().ReadHoldingRegisters(StanowiskoSK3.Adres, 0, 1, ref rejestry));
            Assert.Equal(ModbusResult.BladOtwarciaPortu, new Modbus().OtworzPolaczenie(stanowisko.Linia.KoniecB + "-brak", 9600));

            int serverId;
            // The slave gives no answer to another address, so the master can only time out.
            Assert.Equal(ModbusResult.TimeoutOdebrania, modbus.ReportServerID(StanowiskoSK3.Adres + 1, out serverId));
            // Register 36 is outside 0-35, so the slave answers with exception code 2.
            Assert.Equal(ModbusResult.BlednyAdresRejestru, modbus.ReadHoldingRegisters(StanowiskoSK3.Adres, 36, 1, ref rejestry));
        }
    }
}
