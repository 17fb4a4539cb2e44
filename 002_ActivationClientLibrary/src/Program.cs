/*
 * Declares an entry point whose Main ignores its arguments and returns immediately.
 */
namespace ActivationClientLibrary
{
    class Program
    {
        static void Main(string[] args)
        {
            
        }
    }
}
