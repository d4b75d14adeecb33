/*
 * Pairs one ModbusRegister with an array of integer values.
 */
namespace it.dratefen.calibrator.Models
{
    public class DataToSend
    {
        public ModbusRegister Register { get; set; }

        public int[] Values { get; set; }

        public DataToSend()
        {

        }
    }
}
