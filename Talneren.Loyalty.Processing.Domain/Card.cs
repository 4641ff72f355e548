using System;

namespace Talneren.Loyalty.Processing.Domain;

public class Card : BaseEntity
{
    public string Number { get; protected set; } = null!;
    public CardState State { get; protected set; }

    /// <summary>
    /// A contact to which the card is issued or <c>null</c> if the card wasnt issued.
    /// </summary>
    public Contact? Contact { get; protected set; }

    protected Card()
    {
    }

    public Card(Guid id, string number, Contact? contact = null)
    {
        Id = id;
        Number = number;
        // Every new card starts as New, even when a contact is passed in.
        State = CardState.New;
        Contact = contact;
    }

    /// <summary>
    /// Sets number, contact and state exactly as given; any state may follow any other.
    /// </summary>
    public void Update(string number, Contact? contact, CardState state)
    {
        Number = number;
        State = state;
        Contact = contact;
    }

    /// <summary>
    /// Связывает карту с контактом и устанавливает статус Активирована.
    /// </summary>
    public void ActivateBy(Contact contact)
    {
        Contact = contact;
        State = CardState.Activated;
    }
    
    /// <summary>
    /// Обновить контакт к которому привязана карта.
    /// </summary>
    public void UpdateContact(Contact contact)
    {
        Contact = contact;
    }
}
