/*
 * Runs Licencja against settings put back to their defaults before each test: with no stored code
 * the program is not activated, wrong codes are refused, and the demo reports remaining days until
 * its stored install date cannot be read.
 */
using BrameRio.Helpers;
using BrameRio.Model;
using BrameRio.Properties;
using System;
using Xunit;

namespace BrameRio.Tests
{
    /// <summary>
    /// The licence before the main window; every test starts from fresh settings.
    /// </summary>
    public class LicencjaTests
    {
        private const string Klucz = "00112233445566778899aabbccddeeff";

        public LicencjaTests()
        {
            // xUnit builds a new instance for each test, so this reset gives every test default
            // settings, whatever earlier tests stored.
            Settings.Default.Reset();
        }

        [Fact]
        public void BezKoduProgramNieJestAktywowany()
        {
            Assert.False(new Licencja().CzyAktywowany());
        }

        [Fact]
        public void BlednyKodJestOdrzucany()
        {
            Licencja licencja = new Licencja();

            Assert.False(licencja.SprawdzKod(Klucz, "abcd"));
            Assert.Throws<FormatException>(() => licencja.SprawdzKod(Klucz, "zzzzzzzz"));
        }

        [Fact]
        public void DemoNaNowychUstawieniachMaPozostaleDni()
        {
            Licencja licencja = new Licencja();

            licencja.ZapamietajNajnowszaDateUruchomienia();

            Assert.InRange(licencja.SprawdzWaznoscDemo(), 1, Constants.WaznoscDemo);
        }

        [Fact]
        public void NieodszyfrowanaDataInstalacjiKonczyDemo()
        {
            Licencja licencja = new Licencja();
            licencja.ZapamietajNajnowszaDateUruchomienia();
            // Overwrites the date recorded above with a value the test expects not to decrypt,
            // which must give -1.
            Settings.Default.DataInst = "00112233";

            Assert.Equal(-1, licencja.SprawdzWaznoscDemo());
        }
    }
}
