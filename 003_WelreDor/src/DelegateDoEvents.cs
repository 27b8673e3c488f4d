/*
 * Declares a void callback type that takes no arguments and returns nothing.
 */
namespace WelreDor
{
    public delegate void DelegateDoEvents();
}
