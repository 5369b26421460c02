/*
 * Runs the program once per test class and checks what it printed and the files it wrote beside
 * the test assembly. xUnit builds one ProgramRun for ProgramRunTests through IClassFixture and
 * hands its captured console text to the tests. The tests read numbers and tables out of that text
 * with regular expressions. They also open the plot and model files the run left behind.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Clustering_Iris.DataStructures;
using Xunit;

namespace Clustering_Iris.Tests
{
    /// <summary>
    /// Runs the program's entry point once on the shipped data file and keeps what it printed.
    /// </summary>
    public class ProgramRun
    {
        public string Output { get; }

        /// <summary>
        /// A path beside the program, where it reads its data and writes its files.
        /// </summary>
        public static string Beside(params string[] parts) =>
            Path.Combine(new[] { AppContext.BaseDirectory }.Concat(parts).ToArray());

        /// <summary>
        /// The steps run in order: delete stale outputs, fix the culture, redirect the console,
        /// invoke the entry point, then restore the console.
        /// </summary>
        public ProgramRun()
        {
            // Files left by an earlier run must not pass for this run's.
            foreach (var path in new[] { Beside("iris_truth.png"), Beside("iris_clusters.png"), Beside("Models", "IrisModel.zip") })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            // The invariant culture makes printed decimals use a dot, which the [\d.]+ pattern and
            // the invariant parsing in the tests expect.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                // The entry point is found through the assembly that defines IrisData and is given
                // an empty argument array. An exception thrown by the program comes out wrapped by
                // Invoke and fails the fixture.
                typeof(IrisData).Assembly.EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() });
            }
            finally
            {
                // Restoring in finally keeps later console output visible even when the program
                // throws.
                Console.SetOut(console);
            }
            Output = captured.ToString();
        }
    }

    /// <summary>
    /// One check a job of a single run: train, majority vote, metrics, plots, saved model, prediction.
    /// </summary>
    public class ProgramRunTests : IClassFixture<ProgramRun>
    {
        private readonly string output;

        public ProgramRunTests(ProgramRun run)
        {
            output = run.Output;
        }

        /// <summary>
        /// Takes the token after "name: ", so "AverageDistance: 0.42" gives 0.42. If the name is
        /// absent, the empty group makes double.Parse throw and fails the test.
        /// </summary>
        private double Number(string name) =>
            double.Parse(Regex.Match(output, name + @": (\S+)").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public void TrainsThreeClustersOnTheWholeFile()
        {
            // Each row holds five integers split by bars, such as "1 | 50 | 0 | 0 | 50". The first
            // is the cluster number and the last is the row total.
            var rows = Regex.Matches(output, @"(?m)^\s*(\d+) \|\s*(\d+) \|\s*(\d+) \|\s*(\d+) \|\s*(\d+)\s*$")
                .Select(m => m.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray())
                .ToList();

            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r[0]));
            Assert.Equal(150, rows.Sum(r => r[4]));
            // Each of the three middle columns must total 50 over the three clusters.
            Assert.All(new[] { 1, 2, 3 }, s => Assert.Equal(50, rows.Sum(r => r[s])));
        }

        [Fact]
        public void PrintsTheDominantSpeciesOfEachClusterAndTheAccuracy()
        {
            for (int cluster = 1; cluster <= 3; cluster++)
            {
                Assert.Matches($@"Cluster {cluster}: Iris-\w+ \(\d+/\d+, purity=", output);
            }
            var accuracy = Regex.Match(output, @"Majority-vote accuracy: ([\d.]+) %").Groups[1].Value;
            Assert.True(double.Parse(accuracy, CultureInfo.InvariantCulture) > 80, output);
        }

        [Fact]
        public void PrintsFinitePositiveMetrics()
        {
            foreach (var name in new[] { "AverageDistance", "DaviesBouldinIndex" })
            {
                var value = Number(name);
                Assert.True(double.IsFinite(value) && value > 0, $"{name} = {value}");
            }
        }

        [Fact]
        public void DrawsBothPlotsAsPng()
        {
            foreach (var file in new[] { "iris_truth.png", "iris_clusters.png" })
            {
                var head = File.ReadAllBytes(ProgramRun.Beside(file)).Take(8);
                // Compares the first eight bytes with the standard PNG file signature.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, head);
            }
        }

        [Fact]
        public void SavesTheModel()
        {
            Assert.True(new FileInfo(ProgramRun.Beside("Models", "IrisModel.zip")).Length > 0);
        }

        [Fact]
        public void ReloadsTheModelAndScoresOneFlower()
        {
            Assert.InRange(Number("Assigned cluster"), 1, 3);
            Assert.Equal(3, Number("Distances vector length"));
            // The distances are comma-separated, and one is expected per cluster.
            var distances = Regex.Match(output, @"Distances: (.+)").Groups[1].Value.Split(", ");
            Assert.Equal(3, distances.Length);
        }
    }
}
