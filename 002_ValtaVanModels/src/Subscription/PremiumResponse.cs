/*
 * Reports a subscription's next and last bill dates, billing interval text, billed amount and
 * whether it cancels at the end of the period.
 */
namespace ValtaVan.Models.Subscription;

public class PremiumResponse
{
    public DateTime NextBillDate { get; set; }
    public DateTime LastBillDate { get; set; }
    public string? BillInterval { get; set; }
    public double BilledAmount { get; set; }
    public bool CancelAtEndOfPeriod { get; set; }
}
