/*
 * Lists four size kinds; Default is zero, so unset fields take it.
 */
namespace Q2CrNet
{
    //
    //  QCrSizeType
    //
    public enum QCrSizeType
    {
        Default,
        Normal,
        Maximized,
        Minimized
    };
}
