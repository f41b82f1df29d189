using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Quabera
{
	/// <summary>
	/// Peripheral functionality class:
	/// Command 0x20-0x2F
	/// </summary>
	public class PeripheryControl
	{
		private readonly Reader _reader;

		internal PeripheryControl(Reader reader)
		{
			_reader = reader;
		}

		/// <summary>
		/// Set LED Pattern
		/// </summary>
		/// <param name="pattern">Bitmask for LEDs, 1 = ON, 0 = OFF</param>
		public void LedControl(byte pattern)
		{
			_reader.StxEtxRequest("2003" + pattern.ToString("X2"));
		}

		/// <summary>
		/// Read digital inputs
		/// </summary>
		/// <returns>Pattern of digital inputs, Bit (pinnumber)= 1 signaled, 0 inactive</returns>
		public byte ReadDigitalInputs()
		{
			// The reply from index 4 on is parsed as hex, and a value above FF throws
			// OverflowException.
			return byte.Parse(_reader.StxEtxRequest("2004").Substring(4), NumberStyles.HexNumber);
		}

		/// <summary>
		/// Control output lines
		/// </summary>
		/// <param name="mask">Bitmask for output control, Bit (pinnumber) = 1 Mask active</param>
		/// <param name="value">Outputvalue for masked bits, 1 = active, no effekt if masked = 0</param>
		public void DigitalOutputControl(UInt16 mask, UInt16 value)
		{
			_reader.StxEtxRequest("2008" + mask.ToString("X4") + value.ToString("X4"));
		}


		/// <summary>
		/// Control relays 
		/// </summary>
		/// <param name="mask">Bitmask for relay control, 1 = mask active</param>
		/// <param name="value">Relay value for masked bits.</param>
		public void RelayControl(UInt16 mask, UInt16 value)
		{
			_reader.StxEtxRequest("2009" + mask.ToString("X4") + value.ToString("X4"));
		}


		/// <summary>
		/// Read RTC, only equal to the PC-clock if WC was called in this session
		/// </summary>
		/// <returns>RTC control time, DateTime.MinValue if value doesn't exist (corrupted / not set)</returns>
		public DateTime ReadClock()
		{
			string _src = _reader.StxEtxRequest("200A");
			try
			{
				// Fields are two decimal digits: seconds at 4, minutes at 6, hours at 8, day at
				// 12, month at 14, and years since 2000 at 16. Index 10 holds the weekday that
				// WriteClock sends and is skipped. A short reply or an out-of-range value yields
				// MinValue, but non-digits still throw FormatException.
				return new DateTime(2000 + int.Parse(_src.Substring(16, 2)), int.Parse(_src.Substring(14, 2)),
					int.Parse(_src.Substring(12, 2)), int.Parse(_src.Substring(8, 2)), int.Parse(_src.Substring(6, 2)),
					int.Parse(_src.Substring(4, 2)));
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Write current date & time to RTC (UTC)
		/// </summary>
		public void WriteClock()
		{
			WriteClock(DateTime.Now);
		}

		/// <summary>
		/// Write date & time to RTC (UTC)
        /// </summary>
        /// <param name="time">Date and time to write</param>
		public void WriteClock(DateTime time)
		{
			var current = TimeZone.CurrentTimeZone; //gets the current TimeZone
			var utc_time = time.ToUniversalTime(); //convert to Universal time (UTC)
			// DST is judged on the time argument, not on its UTC conversion.
			UInt16 is_dlst = (UInt16)(time.IsDaylightSavingTime() ? 1 : 0); //check if DLST


			// Digits are decimal to match the decimal parse in ReadClock. Sunday is 00, and the
			// year keeps two digits, so 2024 becomes 24.
			var _src = "200B"
				+ utc_time.Second.ToString("D2")
				+ utc_time.Minute.ToString("D2")
				+ utc_time.Hour.ToString("D2")
				+ ((int)utc_time.DayOfWeek).ToString("D2")
				+ utc_time.Day.ToString("D2")
				+ utc_time.Month.ToString("D2")
				+ (utc_time.Year % 100).ToString("D2");

			_reader.StxEtxRequest(_src);

			//set and save the DLST offset in the device system controller, needed for standalone operation,
			//or for satndalone operation when connected to the PC
			_reader.SystemControl.EditSystemSetting(17, is_dlst);
			// Offset is stored biased by 128 so negative zones fit an unsigned value, with the DST
			// hour taken out: UTC+1 in summer gives 2 + 128 - 1 = 129, UTC-5 in winter gives 123.
			// The cast truncates fractional hours.
			_reader.SystemControl.EditSystemSetting(69, (UInt16)(current.GetUtcOffset(time).TotalHours + 128 - is_dlst));

			//need to write to writable sections, to get it o be active also after a reset
			_reader.StxEtxRequest("E002");
		}


		/// <summary>
		/// Read the current Mux-Step.
		/// </summary>
		/// <returns>Mux-step</returns>
		public MuxStep GetAntennaMuxStatus()
		{
			return new MuxStep(_reader.StxEtxRequest("200C").Substring(4));
		}

		/// <summary>
		/// Set the antenna multiplexer to the given Mux-Step
		/// </summary>
		/// <param name="step">Mux-Step with power, phase and ports to select</param>
		public void SetAntennaMux(MuxStep step)
		{
			// Each field must be 0 to 15, because a larger value formats as two digits and shifts
			// every field after it.
			_reader.StxEtxRequest("200D" + step.Power.ToString("X1") + step.Phase.ToString("X1")
				+ step.SecondaryPort.ToString("X1") + step.PrimaryPort.ToString("X1"));
		}

        /// <summary>
        /// Select configuation for antenna multiplexer
        /// </summary>
        /// <param name="step">Mux-Step from which to determine which multiplexers are connected to which port. The step does NOT need to be equal to the current step. </param>
        /// <param name="port">1-based port number</param>
        /// <param name="powerStep">power level</param>
		public void SetAntennaMux(MuxStep step, int port, int powerStep = 0)
		{
			// With primary multiplexers the port goes in the last (primary) digit, otherwise in
			// the secondary digit, and phase is always 0. Port 3 at power step 2 gives 200D2003 or
			// 200D2030.
			if (step.PrimaryCnt > 0)
			{
				_reader.StxEtxRequest("200D" + powerStep.ToString("X1") + "00" + port.ToString("X1"));
				return;
			}

			_reader.StxEtxRequest("200D" + powerStep.ToString("X1") + "0" + port.ToString("X1") + "0");
		}

		/// <summary>
		/// Measure reader SWR with the current power-step & antenna configuration.
		/// </summary>
		/// <returns>SWR value</returns>
		public double MeasureSWR()
		{
			if (!_reader.IsConnected) return 0;
			var swrStr = _reader.StxEtxRequest("1014");
			// Characters 12 to 15 hold the SWR in thousandths as hex, so 05DC (1500) gives 1.5.
			return Convert.ToInt32(swrStr.Substring(12, 4), 16) / 1000.0;
        }


        /// <summary>
        /// Measure SWR after setting the powerStep and port. (No need to do the choice before).
        /// </summary>
        /// <param name="step">Mux-Step from which to determine which multiplexers are connected to which port. The step does NOT need to be equal to the current step. </param>
        /// <param name="port">1-based port number</param>
        /// <param name="powerStep">power level</param>
        /// <returns>SWR value</returns>
        public double MeasureSWR(MuxStep step, int port, int powerStep = 0)
        {
            // The mux must be set first, because the measurement uses the current configuration.
            SetAntennaMux(step, port, powerStep);
            return MeasureSWR();
        }

		/// <summary>
		/// Read temperature sensor. THIS will actually influence short-on performacne so dont set this very often
		/// </summary>
		/// <param name="temparature">Temperaure in degree-celsius</param>
		/// <returns>Request outcome</returns>
		public Boolean ReadSystemTemperature(out int temparature)
		{
			return ReadTemperatureSensor(0, out temparature);
		}

		/// <summary>
		/// Read temperature sensor. THIS will actually influence short-on performacne so dont set this very often
		/// </summary>
		/// <param name="temperature">Temperaure in degree-celsius</param>
		/// <returns>Request outcome</returns>
		public Boolean ReadSupplementalTemperature(out int temperature)
		{
			return ReadTemperatureSensor(1, out temperature);
		}

		/// <summary>
		/// Base function.
		/// </summary>
		private Boolean ReadTemperatureSensor(Byte sensorIndex, out int temperature)
		{
			try
			{
				string _src = _reader.StxEtxRequest("200E" + sensorIndex.ToString("X2"));
				int _temp = Int32.Parse(_src.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
				// Integer arithmetic truncates toward zero: 300 gives 26, and 270 gives -3.
				temperature = (_temp * 10 - 2732) / 10; //convert Kelvin to degree Celsius
			}
			catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
			{
				//The second sensor is not supported on all Amadeus TDSP based reader
				temperature = 0;
				return false;
			}

			return true; //success
		}

		/// <summary>
		/// Turn on the internal buzzer.
		/// </summary>
		/// <param name="time">Time to turn buzzer on</param>
		public void Buzzer(UInt16 time)
		{
			_reader.StxEtxRequest("200F" + time.ToString("X4"));
		}

		/// <summary>
		/// Reads the Port configuration of the reader
		/// </summary>
		/// <returns>Port Configuration structure</returns>
		public PortConfiguration GetPortConfiguration()
		{
			// After the first four characters, the reply holds five two-digit hex counts, then one
			// four-digit hex value per power step starting at index 10.
			var data = _reader.StxEtxRequest("1026").Substring(4);
			byte noInputs = byte.Parse(data.Substring(0, 2), NumberStyles.HexNumber);
			byte noOutputsOc = byte.Parse(data.Substring(2, 2), NumberStyles.HexNumber);
			byte noOutputsRelay = byte.Parse(data.Substring(4, 2), NumberStyles.HexNumber);
			byte noAntennas = byte.Parse(data.Substring(6, 2), NumberStyles.HexNumber);
			byte noPwrSteps = byte.Parse(data.Substring(8, 2), NumberStyles.HexNumber);

			var steps = new List<string>();

			for (int i = 0; i < noPwrSteps; i++)
			{
				// Each step value is kept as a decimal string. A reply shorter than 10 + 4 *
				// noPwrSteps characters throws ArgumentOutOfRangeException.
				var step = int.Parse(data.Substring(10 + i * 4, 4), NumberStyles.HexNumber).ToString();
				steps.Add(step);
			}
			return new PortConfiguration(noInputs, noOutputsOc, noOutputsRelay, noAntennas, noPwrSteps, steps.ToArray());
		}

	}


	/// <summary>
	///  Reader Port configuration information (from 0x10:0x26). As well as mW per power step..
	/// </summary>
	public struct PortConfiguration
	{
		public byte NoInputs;
		public byte NoOcOutputs;
		public byte NoRelayOutputs;
		public byte NoAntennas;
		public byte NoPWRSteps;
		public string[] MilliwatPerPWRStep;

		public PortConfiguration(byte noInputs,byte noOcOutputs, byte noRelayOutputs, byte noAntennas, byte noPWRSteps, string[] milliwatPerPWRStep)
		{
			NoInputs = noInputs;
			NoOcOutputs = noOcOutputs;
			NoRelayOutputs = noRelayOutputs;
			NoAntennas = noAntennas;
			NoPWRSteps = noPWRSteps;
			MilliwatPerPWRStep = milliwatPerPWRStep;
		}

		/// <summary>
		/// Convert the Port Configuration object to a List. 
		/// </summary>
		/// <returns>List of each property name and value as a string array</returns>
		public List<string[]> ToList()
		{
			var data = new List<string[]>();
			string mwStr = "";
			data.Add(new string[] { "NoInputs", NoInputs.ToString() });
			data.Add(new string[] { "NoOcOutputs", NoOcOutputs.ToString() });
			data.Add(new string[] { "NoRelayOutputs", NoRelayOutputs.ToString() });
			data.Add(new string[] { "NoAntennas", NoAntennas.ToString() });
			data.Add(new string[] { "NoPWRSteps", NoPWRSteps.ToString() });
			for (int i = 0; i < MilliwatPerPWRStep.Length; i++)
			{
				// Every entry is followed by a semicolon, so 100 and 200 give "100;200;", and a
				// null array throws here.
				mwStr = mwStr + MilliwatPerPWRStep[i] + ";";
			}

			data.Add(new string[] { "MilliwatPerPWRStep", mwStr });
			return data;
		}
	}
}
