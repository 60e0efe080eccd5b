/*
 * Runs App.Main end to end against the simulated E4980A, choosing the DUT through the E4980A_DUT
 * environment variable and capturing console output, then checks the printed model, Cp, D and
 * error text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Example1.Tests
{
    public class AppTests
    {
        private static string Run(string dut)
        {
            Environment.SetEnvironmentVariable("E4980A_DUT", dut);
            StringWriter output = new StringWriter();
            // Four empty lines answer any Console.ReadLine the app makes, so it never blocks
            // waiting for Enter.
            Console.SetIn(new StringReader("\n\n\n\n"));
            Console.SetOut(output);
            App.Main(new string[0]);
            return output.ToString();
        }

        [Fact]
        public void MeasuresTheDutAsCpAndD()
        {
            string output = Run("100e-12,2");

            // A series C and R seen in parallel: D = wRC, Cp = C / (1 + D^2)
            double dissipation = 2 * Math.PI * 1e6 * 2 * 100e-12;
            double capacitance = 100e-12 / (1 + dissipation * dissipation);
            Match result = Regex.Match(output, "The value of Cp is(.+) & D is(.+)");
            Assert.Contains("InstrumentModel: E4980A", output);
            // The tolerance is one part in a billion: with w = 2π·1e6, D = w·2·100e-12 ≈ 1.257e-3,
            // so Cp lands just under 100 pF.
            Assert.Equal(capacitance, double.Parse(result.Groups[1].Value), capacitance * 1e-9);
            Assert.Equal(dissipation, double.Parse(result.Groups[2].Value), dissipation * 1e-9);
            Assert.Contains("ErrorQuery: 0, No error", output);
        }

        [Fact]
        public void PrintsWhyWithoutAValidDutAndStillEnds()
        {
            string output = Run("100e-12");

            Assert.Contains("E4980A_DUT=100e-12 is not two numbers", output);
            Assert.EndsWith("Done - Press Enter to Exit" + Environment.NewLine, output);
        }
    }
}
