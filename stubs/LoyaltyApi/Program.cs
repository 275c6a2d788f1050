// Stand-in for the loyalty points API server: its start.
using System;
using System.Linq;

namespace LoyaltyApi
{
    public static class Program
    {
        /// <summary>Arguments: prefix token userName password, then each guest as msisdn=balance in hundredths.</summary>
        public static void Main(string[] args)
        {
            var balances = args.Skip(4).Select(arg => arg.Split('=')).ToDictionary(pair => long.Parse(pair[0]), pair => long.Parse(pair[1]));
            using var server = new LoyaltyApiServer(args[0], args[1], args[2], args[3], balances, Console.Out);
            Console.WriteLine($"Loyalty API stand-in listening on {args[0]}");
            server.Start().Wait();
        }
    }
}
