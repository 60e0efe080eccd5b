// Stand-in for the Agilent E4980A IVI-COM driver and the instrument behind it: it only runs simulated.
// The simulated DUT is read from E4980A_DUT as "C,R": a capacitance in farads in series with a resistance in ohms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Agilent.AgilentE4980A.Interop
{
    public enum AgilentE4980AFunctionTypeEnum
    {
        AgilentE4980AFunctionTypeCpd
    }

    public enum AgilentE4980APageEnum
    {
        AgilentE4980APageMeasureMeas
    }

    public interface IAgilentE4980A
    {
        AgilentE4980AIdentity Identity { get; }
        AgilentE4980AFunction Function { get; }
        AgilentE4980AMeasurement Measurement { get; }
        AgilentE4980ACorrection Correction { get; }
        AgilentE4980ASystem System { get; }
        AgilentE4980ADisplay Display { get; }
        AgilentE4980AResult Result { get; }
        AgilentE4980AUtility Utility { get; }
        bool Initialized { get; }
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        void Close();
    }

    public class AgilentE4980AClass : IAgilentE4980A
    {
        public AgilentE4980AIdentity Identity { get; } = new AgilentE4980AIdentity();
        public AgilentE4980AFunction Function { get; } = new AgilentE4980AFunction();
        public AgilentE4980AMeasurement Measurement { get; }
        public AgilentE4980ACorrection Correction { get; } = new AgilentE4980ACorrection();
        public AgilentE4980ASystem System { get; } = new AgilentE4980ASystem();
        public AgilentE4980ADisplay Display { get; } = new AgilentE4980ADisplay();
        public AgilentE4980AResult Result { get; }
        public AgilentE4980AUtility Utility { get; } = new AgilentE4980AUtility();
        public bool Initialized { get; private set; }

        public AgilentE4980AClass()
        {
            Measurement = new AgilentE4980AMeasurement(Utility.Errors);
            Result = new AgilentE4980AResult(Measurement);
        }

        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            // Ignores IdQuery and Reset and throws InvalidOperationException unless OptionString
            // asks for Simulate=true, unlike the IVI driver, which opens a session to the
            // instrument at ResourceName when not simulating.
            if (!Regex.IsMatch(OptionString, @"Simulate\s*=\s*true", RegexOptions.IgnoreCase))
                throw new InvalidOperationException("No instrument can be reached at " + ResourceName +
                    ": this stand-in driver only runs with Simulate=true");
            Identity.InstrumentModel = Regex.Match(OptionString, @"Model\s*=\s*([^,\s]*)").Groups[1].Value;
            Initialized = true;
        }

        public void Close()
        {
            Initialized = false;
        }
    }

    public class AgilentE4980AIdentity
    {
        public string Identifier { get; } = "AgilentE4980A";
        public string Revision { get; } = "1.0 (simulated stand-in)";
        public string Vendor { get; } = "Agilent Technologies";
        public string InstrumentModel { get; internal set; }
        public string InstrumentFirmwareRevision { get; } = "simulated";
        public string InstrumentManufacturer { get; } = "Agilent Technologies";
    }

    public class AgilentE4980AFunction
    {
        public AgilentE4980AFunctionTypeEnum ImpedanceType { get; set; }
    }

    public class AgilentE4980AMeasurement
    {
        private readonly Queue<(int, string)> errors;
        private double frequency = 1e3;
        private double voltageLevel = 1;

        internal AgilentE4980AMeasurement(Queue<(int, string)> errors)
        {
            this.errors = errors;
        }

        public double Frequency
        {
            get { return frequency; }
            set { frequency = InRange(value, 20, 2e6, frequency); }
        }

        public double VoltageLevel
        {
            get { return voltageLevel; }
            set { voltageLevel = InRange(value, 0, 2, voltageLevel); }
        }

        private double InRange(double value, double minimum, double maximum, double current)
        {
            if (value >= minimum && value <= maximum)
                return value;
            errors.Enqueue((-222, "Data out of range"));
            return current;
        }
    }

    // The simulated fixture has no residuals: correction only keeps its state.
    public class AgilentE4980ACorrection
    {
        public bool OpenEnabled { get; set; }
        public bool ShortEnabled { get; set; }

        /// <summary>
        /// Both execute methods do nothing here, unlike the instrument, which measures the open or
        /// short fixture to record its residuals.
        /// </summary>
        public void OpenExecuteAll()
        {
        }

        public void ShortExecuteAll()
        {
        }
    }

    public class AgilentE4980ASystem
    {
        /// <summary>
        /// Returns at once, unlike the IVI driver, which waits for the instrument to finish pending
        /// operations or for the time limit to pass.
        /// </summary>
        public void WaitForOperationComplete(int MaxTimeMilliseconds)
        {
        }
    }

    public class AgilentE4980ADisplay
    {
        public AgilentE4980APageEnum SelectPage { get; set; }
    }

    public class AgilentE4980AResult
    {
        private readonly AgilentE4980AMeasurement measurement;

        internal AgilentE4980AResult(AgilentE4980AMeasurement measurement)
        {
            this.measurement = measurement;
        }

        /// <summary>
        /// Unlike the instrument, this computes Cp and D from the E4980A_DUT series C,R at the set
        /// Frequency alone, ignoring ImpedanceType and VoltageLevel, and throws when the variable
        /// is missing or malformed.
        /// </summary>
        public void FormattedImpedance(ref double Primary, ref double Secondary, ref short Status, ref short QuasiMeasurementStatus)
        {
            string dut = Environment.GetEnvironmentVariable("E4980A_DUT");
            string[] values = (dut ?? "").Split(',');
            if (values.Length != 2 ||
                !double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double capacitance) ||
                !double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double resistance))
                throw new InvalidOperationException((dut == null ? "E4980A_DUT is not set" : "E4980A_DUT=" + dut + " is not two numbers") +
                    ": give the DUT as C,R in farads and ohms, e.g. E4980A_DUT=100e-12,2");
            double omega = 2 * Math.PI * measurement.Frequency;
            Complex admittance = 1 / new Complex(resistance, -1 / (omega * capacitance));
            Primary = admittance.Imaginary / omega;
            Secondary = admittance.Real / admittance.Imaginary;
            Status = 0;
            QuasiMeasurementStatus = 0;
        }
    }

    public class AgilentE4980AUtility
    {
        internal Queue<(int, string)> Errors { get; } = new Queue<(int, string)>();

        public void ErrorQuery(ref int ErrorCode, ref string ErrorMessage)
        {
            (ErrorCode, ErrorMessage) = Errors.Count > 0 ? Errors.Dequeue() : (0, "No error");
        }
    }
}
