/*
 * Issues ids in two ways. One is in memory: a prefix, a second-resolution timestamp and a
 * per-prefix counter, guarded by a lock. The other is a per-type counter persisted in a text file
 * under the data folder. The manager is a singleton, so the in-memory counters are shared by every
 * caller and start afresh when the process starts. A null variant returns null or 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Timing;

namespace WeOnlineApp.CommonManager.AppGuids
{
    /// <summary>Issues record numbers and account numbers.</summary>
    public interface IAppGuidManager
    {
        /// <summary>Prefix of the type + yyyyMMddHHmmss + 4-digit sequence, e.g. PLAY201911281022370001.</summary>
        string GetNextRecordId(DataLibType type);

        Task<string> GetNextRecordIdAsync(DataLibType type);

        /// <summary>The next number of the type (1, 2, ...), counted in a file under the data folder.</summary>
        Task<int> GetGuidFromFileAsync(AppGuidType type);
    }

    public class AppGuidManager : IAppGuidManager, ISingletonDependency
    {
        /// <summary>
        /// Any type missing from this map makes GetNextRecordId throw on lookup.
        /// </summary>
        private static readonly Dictionary<DataLibType, string> Prefixes = new Dictionary<DataLibType, string>
        {
            { DataLibType.Bas, "BAS" },
            { DataLibType.CommonType, "COM" },
            { DataLibType.Question, "QUES" },
            { DataLibType.Train, "CAMP" },
            { DataLibType.CampPlayInfo, "PLAY" },
            { DataLibType.LocalData, "PLAY" } // the application issues play ids from both CampPlayInfo and LocalData
        };

        /// <summary>
        /// The last stamp and sequence issued for each prefix; both are read and written only
        /// inside the lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, (string Stamp, int Seq)> _last = new Dictionary<string, (string, int)>();
        private readonly object _fileLock = new object();

        public string GetNextRecordId(DataLibType type)
        {
            lock (_last)
            {
                // CampPlayInfo and LocalData share the PLAY prefix, so they draw from one
                // sequence.
                var prefix = Prefixes[type]; // one sequence per prefix
                var stamp = Clock.Now.ToString("yyyyMMddHHmmss");
                var seq = 1;
                // The stamp has fixed-width digits, so ordinal comparison follows time order; with
                // a later second the sequence restarts at 1.
                if (_last.TryGetValue(prefix, out var last) && string.CompareOrdinal(last.Stamp, stamp) >= 0)
                {
                    // same second (or the clock went back): continue the last sequence
                    stamp = last.Stamp;
                    seq = last.Seq + 1;
                }
                _last[prefix] = (stamp, seq);
                // D4 only pads, so a sequence past 9999 in one second gives five digits, e.g.
                // PLAY201911281022370001 then PLAY2019112810223710000.
                return prefix + stamp + seq.ToString("D4");
            }
        }

        public Task<string> GetNextRecordIdAsync(DataLibType type)
        {
            return Task.FromResult(GetNextRecordId(type));
        }

        public Task<int> GetGuidFromFileAsync(AppGuidType type)
        {
            lock (_fileLock)
            {
                var file = DataFolder.Combine("AppGuid.txt");
                // Each line is Name=Number; lines that don't split into two parts are skipped,
                // while a non-numeric number or a repeated name throws.
                var counters = File.Exists(file)
                    ? File.ReadAllLines(file).Select(l => l.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => int.Parse(p[1]))
                    : new Dictionary<string, int>();
                // A type that isn't in the file yet starts from 0, so its first number is 1; the
                // whole file is rewritten afterward.
                counters.TryGetValue(type.ToString(), out var value);
                counters[type.ToString()] = ++value;
                File.WriteAllLines(file, counters.Select(c => c.Key + "=" + c.Value));
                return Task.FromResult(value);
            }
        }
    }

    public class NullAppGuidManager : IAppGuidManager
    {
        public static NullAppGuidManager Instance { get; } = new NullAppGuidManager();

        public string GetNextRecordId(DataLibType type) => null;

        public Task<string> GetNextRecordIdAsync(DataLibType type) => Task.FromResult<string>(null);

        public Task<int> GetGuidFromFileAsync(AppGuidType type) => Task.FromResult(0);
    }
}
