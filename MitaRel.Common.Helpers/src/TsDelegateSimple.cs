/*
 * Declares a delegate type taking no arguments and returning nothing.
 */
namespace MitaRel.Common.Helpers
{
    public delegate void TsDelegateSimple();
}
