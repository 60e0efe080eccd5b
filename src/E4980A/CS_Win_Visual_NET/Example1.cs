using System;
using Agilent.AgilentE4980A.Interop;


namespace Example1
{
    public class App
    {

        /// <summary>
        /// The driver is a COM object, so the main thread runs in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Starts null so the finally block can tell whether the constructor ran.
            Agilent.AgilentE4980A.Interop.IAgilentE4980A driver = null;

            try
            {
                //Create the driver instance
                driver = new Agilent.AgilentE4980A.Interop.AgilentE4980AClass();

                //Print inherent identity information
                string id;
                // These describe the driver itself and are read before Initialize; the instrument
                // fields come after it.
                id = driver.Identity.Identifier;
                Console.WriteLine("Identifier: {0}", id);
                id = driver.Identity.Revision;
                Console.WriteLine("Revision: {0}", id);
                id = driver.Identity.Vendor;
                Console.WriteLine("Vendor: {0}", id);


                // Set VISA string, IP address, or USB serial number of instrument
                string ioResource = "GPIB0::17::INSTR";

                // Set the Initialize options
                string initOption = "QueryInstrStatus=true, Simulate=true";

                // Set driver setup string (Model number)
                string driverSetup = "DriverSetup= Model=E4980A, Trace=false";


                //Initialize the driver
                driver.Initialize(ioResource, false, true, initOption + "," + driverSetup);


                //Print instrumentation identity information
                id = driver.Identity.InstrumentModel;
                Console.WriteLine("InstrumentModel: {0}", id);
                id = driver.Identity.InstrumentFirmwareRevision;
                Console.WriteLine("InstrumentFirmwareRevision: {0}", id);
                id = driver.Identity.InstrumentManufacturer;
                Console.WriteLine("InstrumentManufacturer: {0}", id);

                // declare the result variables
                double Primary = 0;
                double Secondary = 0;
                short Status = 0;
                short QuasiMeasurementStatus = 0;

                // Measurement Function Setup (Cp - D)
                driver.Function.ImpedanceType =
                    AgilentE4980AFunctionTypeEnum.
                        AgilentE4980AFunctionTypeCpd;

                // Set the Test Signal Level to 1.5 V
                driver.Measurement.VoltageLevel = 1.5;

                // Set the Test Signal Frequency to 1 MHz
                driver.Measurement.Frequency = 1e06;

                // Open Correction
                Console.WriteLine(
                    "\nConnect the 16047E Direct Couple Test Fixture " +
                    "\n And leave the 16047E in an OPEN condition & press enter");
                // Each pause lets the fixture be set up first, so the open and short corrections
                // are run before the DUT is connected.
                Console.ReadLine();

                // Open correction Execute All is executed
                driver.Correction.OpenExecuteAll();

                //Wait for operation complete
                driver.System.WaitForOperationComplete(29000);

                //Set Open correction true
                driver.Correction.OpenEnabled = true;

                // Short correction
                Console.WriteLine(
                    "\nConnect a shorting bar to the Agilent 16047E to " +
                    "\nset up the SHORT condition & press enter");
                Console.ReadLine();

                //Short Execute All is executed
                driver.Correction.ShortExecuteAll();

                // Wait for Short operation complete
                driver.System.WaitForOperationComplete(20000);

                // Set Short correction true
                driver.Correction.ShortEnabled = true;

                // Test a device
                Console.WriteLine(
                    "\nConnect the DUT to the test fixture & press enter");
                Console.ReadLine();

                // Display Measurement result
                driver.Display.SelectPage =
                    AgilentE4980APageEnum.AgilentE4980APageMeasureMeas;


                // Get the formatted data of the primary measurement result 
                driver.Result.FormattedImpedance(ref Primary,
                    ref Secondary, ref Status, ref QuasiMeasurementStatus);

                Console.WriteLine("\nThe value of Cp is" +
                                  Primary + " & D is" + Secondary);



                //Display any error messages
                int errCode = -1;
                string errMsg = null;
                Console.WriteLine("");
                // errCode starts at -1 so the queue is read at least once; each call takes one
                // entry off the queue, and the loop stops at the first code 0.
                while (errCode != 0)
                {
                    driver.Utility.ErrorQuery(ref errCode, ref errMsg);
                    Console.WriteLine("ErrorQuery: {0}, {1}", errCode, errMsg);
                }

            }


            catch (Exception ex)
            {
                // Any driver exception is shown only as its message, and the finally block still
                // runs.
                Console.WriteLine(ex.Message);
            }

            finally
            {
                // The driver is closed only if it was created and Initialize succeeded, so a
                // failure in the constructor or in Initialize skips Close.
                if (driver != null)
                    if (driver.Initialized)
                        driver.Close();
            }

            // Placed after finally so the prompt appears on both success and failure.
            Console.WriteLine("Done - Press Enter to Exit");
            Console.ReadLine();
        }

    }
}
