/*
 * Assigns a static method with a string parameter to the DelegString delegate type.
 */
namespace Zenriren.Basic
{
    
    public class DelegNull
    {
        public void test()
        {
            DelegString c = delegString;
        }

        public static void delegString(string Text)
        {
        



        }

    }


}
