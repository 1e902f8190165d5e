/*
 * Kinds of stored file with fixed numbers; SignaturePage sends Signature.
 */
namespace DeliveryBusiness
{
    public enum StoredFileType
    {
        Photo = 0,
        Signature = 1
    }
}
