/*
 * Hashes the input's two halves separately and puts the first half's hash in the upper 32 bits;
 * 'abcde' splits into 'ab' and 'cde'.
 */
using System;

namespace SelnoNia.Util
{
   public static class StatUtil
    {
       public static Int64 GetHashCodeInt64(string input)
       {
           string firstHalf = input.Substring(0, input.Length / 2);
           string secondHalf = input.Substring(input.Length / 2);
           Int64 result = (((Int64)firstHalf.GetHashCode()) << 32) | (uint)secondHalf.GetHashCode();
           return result;
       }
    }
}
