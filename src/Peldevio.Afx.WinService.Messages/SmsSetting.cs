/*
 * Single SMS settings row; SmsDeliveryMethodID is read as SmsDeliveryMethodEnum to choose the
 * provider.
 */
namespace Peldevio.Afx.WinService.Messages
{
    public class SmsSetting
    {
        public byte SmsSettingID { get; set; }
        public short SmsDeliveryMethodID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserRef { get; set; }
    }
}
