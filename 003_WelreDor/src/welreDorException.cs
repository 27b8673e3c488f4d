/*
 * Declares a void callback type that receives a single string message.
 */
namespace WelreDor
{
    public delegate void welreDorException(string message);
}
