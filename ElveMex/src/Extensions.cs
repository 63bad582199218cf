/*
 * Adds a string extension that cuts text into consecutive pieces of n characters, throwing
 * ArgumentException for null or empty text or n below 1.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

public static class Extensions
{
    public static List<string> Split(this string str, int n)
    {
        if (string.IsNullOrEmpty(str) || n < 1)
        {
            throw new ArgumentException();
        }

        List<string> returnValue = new List<string>();
        for (int i = 0; i < str.Length; i += n)
        {
            // The last piece keeps the remainder: "abcde" with n 2 gives "ab", "cd", "e".
            returnValue.Add(str.Substring(i, Math.Min(n, str.Length - i)));
        }

        return returnValue;
    }
}
