// Stand-in for the Steamworks leaderboard handle (Steamworks.Data.Leaderboard) that the game's Steam
// layer sends scores through. It sends nothing; it records each score it would send.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public class Leaderboard
    {
        public static readonly List<int> SentScores = new List<int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<bool> SubmitScoreAsync(int score)
        {
            SentScores.Add(score);
            return Task.FromResult(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<bool> ReplaceScore(int score) => SubmitScoreAsync(score);
    }
}
