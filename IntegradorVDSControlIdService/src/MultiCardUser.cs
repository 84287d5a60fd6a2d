/*
 * Pairs a pin with one card number, a loss flag and a card type. ToString writes all four as
 * tab-separated Name=value pairs.
 */
namespace IntegradorVDSControlIdService
{
    public class MultiCardUser
    {
        public string pin { get; set; }
        public string card_no { get; set; }
        public int loss_card_flag { get; set; }
        public int card_type { get; set; }

        public override string ToString()
        {
            return "Pin=" + pin + "\t" + "CardNo=" + card_no + "\t" + "LossCardFlag=" + loss_card_flag + "\t"
                + "CardType=" + card_type;
        }

        public MultiCardUser() { }
    }
}
