/*
 * Builds a ten-character string of random lowercase letters, drawing each one from a single shared
 * Random instance.
 */
using System;
using System.Text;

namespace ValtaVan.UILibrary
{
    public static class RandomStringGenerator
    {
        private static readonly Random _random = new Random();
        private const string _chars = "abcdefghijklmnopqrstuvwxyz";

        public static string Create()
        {
            var stringBuilder = new StringBuilder(10);
            for (int i = 0; i < 10; i++)
            {
                // Next(26) returns 0 through 25, so every index falls inside _chars.
                stringBuilder.Append(_chars[_random.Next(_chars.Length)]);
            }
            return stringBuilder.ToString();
        }
    }
}
