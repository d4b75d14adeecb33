/*
 * Declares one operation that sends mail to a given address.
 */
namespace it.dratefen.calibrator.IOC {
    public interface ISMSendMail {
        void SendMail(string address);
    }
}
