/*
 * Parses the head options, starts the head, runs its command loop on the console until the loop
 * returns, then stops the head; exits with 2 on bad arguments, otherwise with 0.
 */
using System;
using System.Threading.Tasks;

namespace Dashboards.Host
{
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            HeadOptions options;
            try
            {
                options = HeadOptions.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            Head head = Head.Start(options);
            await head.RunLoop(Console.In, Console.Out);
            head.Stop();
            return 0;
        }
    }
}
