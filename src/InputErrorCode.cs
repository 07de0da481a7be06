/*
 * Declares the business layer's single input error code, INVALID_IDFILE.
 */
namespace WelnoRel.SAMS.BusinessLogicLayer
{
    public enum InputErrorCode
    {
        INVALID_IDFILE
    }
}
