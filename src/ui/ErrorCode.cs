/*
 * Error flags, each a distinct single bit, for testing with bitwise AND.
 */
namespace it.dratefen.calibrator.UI
{
    public class ErrorCode
    {
        public const int FLAG_MEASURE_ERROR = 0x2000;
        public const int FLAG_LOOP_ERROR = 0x4000;
        public const int  FLAG_GENERATION_ERROR = 0x8000;
    }
}
