using System;

namespace Quavivel.PasswordGenerator.Exceptions;

public enum PurchaseError
{
    GeneralError,
    BillingUnavailable,
    ItemAlreadyOwned
}

/// <summary>
/// A store answer other than Ok, as a PurchaseError.
/// </summary>
public class InAppPurchaseException : Exception
{
    public PurchaseError PurchaseError { get; }

    public InAppPurchaseException(PurchaseError purchaseError, string message) : base(message)
    {
        PurchaseError = purchaseError;
    }
}
