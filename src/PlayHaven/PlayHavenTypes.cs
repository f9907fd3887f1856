/*
 * Callback signatures and enums for a content and ad request service; all callbacks except
 * SimpleDismissHandler carry the integer id of their request, together with a dismiss reason,
 * error, purchase or reward where that applies.
 */
namespace PlayHaven
{
    public delegate void BadgeUpdateHandler( int requestId, string badge );
    public delegate void DidDisplayContentHandler( int requestId );
    public delegate void DismissHandler( int requestId, DismissType dismissType );

    /// <summary>
    /// Why displayed content was closed; Unknown is zero, so it is the default value.
    /// </summary>
    public enum DismissType
    {
        Unknown = 0,
        NoContent = 1,
        BackButton = 2,
        Emergency = 3,
        Launch = 4,
        NoThanks = 5,
        OptIn = 6,
        Purchase = 7,
        Reward = 8,
        SelfClose = 9,
    }

    public delegate void ErrorHandler( int requestId, Error error );
    public delegate void PurchasePresentedTriggerHandler( int requestId, Purchase purchase );

    /// <summary>
    /// Outcome of a purchase; Unset is 5, not zero, so a default value of this enum reads as
    /// Bought.
    /// </summary>
    public enum PurchaseResolution
    {
        Bought = 0,
        Cancelled = 1,
        Error = 2,
        Invalid = 3,
        Owned = 4,
        Unset = 5,
    }

    public delegate void RequestCompletedHandler( int requestId );
    public delegate void RequestRegisteredHandler( int requestId );

    /// <summary>
    /// Kinds of request the service handles.
    /// </summary>
    public enum RequestType
    {
        Open = 0,
        Metadata = 1,
        Content = 2,
        Preload = 3,
        CrossPromotionWidget = 4,
    }

    public delegate void RewardTriggerHandler( int requestId, Reward reward );
    /// <summary>
    /// The only callback here with no request id.
    /// </summary>
    public delegate void SimpleDismissHandler();
    public delegate void SuccessHandler( int requestId );
    public delegate void WillDisplayContentHandler( int requestId );
}
