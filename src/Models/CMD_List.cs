/*
 * Numbers commands 1 to 10 as static readonly ints; because they are fields rather than const,
 * they are read at run time and cannot be used as switch case labels.
 */
namespace it.dratefen.calibrator.Models
{
	class CMD_List
    {
        public static readonly int CHANGE_STATUS = 1;
        public static readonly int SET_MAIN_FLAG = 2;
        public static readonly int DATALOGGER = 3;
        public static readonly int SET_TIME = 4;
        public static readonly int CLEAR_MIN_MAX_AVG = 5;
        public static readonly int RESET_AUTO_POWER_OFF = 6;
        public static readonly int SET_AUTO_POWER_OFF = 7;
        public static readonly int SET_TRIGGER_LEVEL = 8;
        public static readonly int PULSE = 9;
        public static readonly int PAUSE_GENERATION_AVG = 10;
	}
}
