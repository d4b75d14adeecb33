/*
 * Holds integer flag codes: two function selectors and single-bit masks. A status word can be
 * tested with value & mask, so 0x0300 & 0x0200 gives 0x0200 and 0x0300 & 0x1000 gives 0.
 */
namespace it.dratefen.calibrator.Models
{
	class FLAGS_List
	{
		public static readonly int FUNCTION_OR = 1;
		public static readonly int FUNCTION_AND = 2;

		public static readonly int MASK_GEN_CJ = 1;
		public static readonly int MASK_ALARM = 2;
		public static readonly int MASK_DATA_LOGGER_BEEP = 4;
		public static readonly int MASK_ACENSION = 8;
		public static readonly int MASK_GEN_OVERFLOW_ALARM = 0x0010;
		public static readonly int MASK_DATA_LOGGER_STATE = 0x0020;
		public static readonly int MASK_MEASURE_PAUSE = 0x0100;
		public static readonly int MASK_GENERATION_PAUSE = 0x0200;
		public static readonly int MASK_MEAS_CJ = 0x1000;
		public static readonly int MASK_DATA_LOGGER_ROTATE_ON_OFF = 0x2000;
			
		/// <summary>
		/// All four ramp masks equal 0x0001, so a test with any of them reads the same bit as the
		/// others.
		/// </summary>
		public static readonly int MASK_RAMP_ENABLE = 0x0001;
		public static readonly int MASK_RAMP_CONTINOUS = 0x0001;
		public static readonly int MASK_RAMP_NEXT = 0x0001;
		public static readonly int MASK_RAMP_NEXT_CONTINOUS = 0x0001;
	}
}
