/*
 * Picks up to count distinct names from a fixed list of sixteen by sorting them on random keys and
 * taking the first count. A count above sixteen gives all sixteen, and zero or a negative count
 * gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace model
{
    public static class NameGenerator
    {
        private static readonly string[] Names =
        {
            "Aldric", "Brenna", "Corvin", "Dagny", "Elowen", "Faramund", "Greta", "Halvard",
            "Isolde", "Jorund", "Kestrel", "Liora", "Magnus", "Nerys", "Osric", "Perrin"
        };

        private static readonly Random Rand = new Random();

        /// <summary>
        /// Distinct bot names of at most 10 characters, in random order.
        /// </summary>
        public static List<string> GenerateNames(int count)
        {
            return Names.OrderBy(_ => Rand.Next()).Take(count).ToList();
        }
    }
}
