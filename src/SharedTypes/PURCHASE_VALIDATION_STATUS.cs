/*
 * Gives the outcome of checking a purchase, with four values from 0 to 3.
 */
namespace SharedTypes
{
    public enum PURCHASE_VALIDATION_STATUS
    {
        NOT_ENOUGH_RESOURCE,
        PURCHASE_VALIDATED,
        VALIDATION_FAILED,
        GIVEN_BY_ADMINISTRATION
    }
}
