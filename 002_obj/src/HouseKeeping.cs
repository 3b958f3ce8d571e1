/*
 * Hands out random integers from one static generator that every caller shares, and the private
 * constructor keeps other code from creating instances.
 */
using System;

namespace GenericUtilities
{
    public class HouseKeeping
    {
        private HouseKeeping()
        {
        }

        //singleton
        private static readonly HouseKeeping _housekeeping = new HouseKeeping();

        static Random rnd = new Random();

        public static int RandomNumber()
        {
            // Next() gives a non-negative value below int.MaxValue.
            return rnd.Next();
        }
    }
}
