/*
 * Holds one jump's offset, its true and false targets, and two text fields.
 */
namespace WelmeRa
{
    public class SilJump
    {
        public long off;
        public int jumpToTrue;
        public int jumpToFalse;
        public string prefix;
        public string number;
    }
}
