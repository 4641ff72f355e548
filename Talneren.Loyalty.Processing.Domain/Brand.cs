/*
 * A brand with a code and its settings for text messages sent from the cash box: the sender name,
 * the template and whether to send them.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class Brand : BaseEntity
{
    public string Code { get; set; } = null!;
    public string? CashBoxSmsSenderName { get; protected set; }
    public string? CashBoxSmsTemplate { get; protected set; }
    public bool NeedSendSmsFromCashBox { get; protected set; }

    public Brand(Guid id, string code, string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox)
    {
        Id = id;
        Code = code;
        // Goes through UpdateSettings so that construction and later changes set the three
        // settings the same way.
        UpdateSettings(cashBoxSmsSenderName, cashBoxSmsTemplate, needSendSmsFromCashBox);
    }

    /// <summary>
    /// Replaces all three settings together; null sender or template values are stored as they are.
    /// </summary>
    public void UpdateSettings(string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox)
    {
        CashBoxSmsSenderName = cashBoxSmsSenderName;
        CashBoxSmsTemplate = cashBoxSmsTemplate;
        NeedSendSmsFromCashBox = needSendSmsFromCashBox;
    }

    protected Brand()
    {
    }
}
