/*
 * Resizes an array passed by reference and keeps its leading elements. For example, length 5 to 3
 * keeps the first three, and 3 to 5 adds two default values. A negative size throws, and a null
 * array becomes a new array.
 */
using System;
namespace Landezo.WirelessHART_Ethernet_Configurator.Toolbox
{
    public static class ArrayHelper
    {
        public static void Resize<T>(ref T[] array, int newSize)
        {
            if ( newSize < 0 )
            {
                throw new ArgumentOutOfRangeException("newSize");
            }
            if ( array == null )
            {
                array = new T[newSize];
                return;
            }
            if ( newSize != array.Length )
            {
                T[] array2 = new T[newSize];
                Array.Copy(array, array2, Math.Min(newSize, array.Length));
                array = array2;
            }
        }
    }
}
