/*
 * Trains a three-cluster k-means model on four iris measurements and reports how well the clusters
 * line up with the known species. Main loads the tab-separated file and splits it roughly 80/20.
 * It fits concatenation, min-max normalization and KMeans on the training part and evaluates on
 * the test part. It then scores every row for the majority-vote tables and the two scatter plots.
 * The fitted model is saved to a zip, loaded back and used through a prediction engine for one
 * hand-built sample, so the save must happen before the load. IrisScoredRow and IrisPrediction
 * read the scored view by column name, so they rely on the PredictedLabel and Score columns that
 * KMeans adds.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using Clustering_Iris.DataStructures;
using IrisClustering.DataStructures; 
using static Microsoft.ML.DataOperationsCatalog;
using ScottPlot;

namespace Clustering_Iris
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Seed 1 makes the split and the KMeans initialization repeat on every run, so printed
            // cluster ids and counts stay comparable between runs.
            var mlContext = new MLContext(seed: 1);

            string dataPath = Path.Combine(AppContext.BaseDirectory, "Data", "iris-full.txt");
            // CreateDirectory does nothing if Models already exists; it has to run before
            // Model.Save, which writes into that folder.
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Models"));
            string modelPath = Path.Combine(AppContext.BaseDirectory, "Models", "IrisModel.zip");

            // The first line is skipped as a header, and columns are matched to IrisData by their
            // LoadColumn indices.
            var fullData = mlContext.Data.LoadFromTextFile<IrisData>(
                dataPath,
                hasHeader: true,
                separatorChar: '\t');

            // The split is random under the context seed, so the test part holds about a fifth of
            // the rows, not an exact count.
            TrainTestData dataSplit = mlContext.Data.TrainTestSplit(fullData, testFraction: 0.2);

            IDataView trainData = dataSplit.TrainSet;
            IDataView testData  = dataSplit.TestSet;

            // Order matters: the four measurements become one Features vector, normalization
            // learns per-slot scales from it, and KMeans clusters the scaled vector; fixZero keeps
            // a raw zero at zero. Label is not in Features, so species never influences the
            // clustering.
            var estimator =
                mlContext.Transforms.Concatenate(
                    "Features",
                    nameof(IrisData.SepalLength),
                    nameof(IrisData.SepalWidth),
                    nameof(IrisData.PetalLength),
                    nameof(IrisData.PetalWidth))
                .Append(
                    mlContext.Transforms.NormalizeMinMax(
                        "Features",
                        fixZero: true))
                .Append(
                    mlContext.Clustering.Trainers.KMeans(
                        featureColumnName: "Features",
                        numberOfClusters: 3));

            // Normalization ranges and the three centroids are learned from training rows only and
            // reused unchanged for every later Transform and prediction.
            var model = estimator.Fit(trainData);

            var testPred = model.Transform(testData);

            // No label column is passed, so the metrics come from distances and features alone;
            // smaller AverageDistance and DaviesBouldinIndex mean tighter, better separated
            // clusters.
            var metrics = mlContext.Clustering.Evaluate(
                data: testPred,
                scoreColumnName: "Score",
                featureColumnName: "Features");

            // This scores training rows too, so the majority-vote accuracy below covers data the
            // model was fitted on.
            var fullScored = model.Transform(fullData);

            PrintMajorityVote(mlContext, fullScored, k: 3);
            PrintClusteringMetrics(metrics);
            PlotTruthAndClusters(mlContext, fullData, model);

            // Storing trainData.Schema keeps the input column layout with the model, so the loaded
            // model can take IrisData rows.
            mlContext.Model.Save(model, trainData.Schema, modelPath);
            Console.WriteLine($"Model zapisany do: {modelPath}");

            Console.WriteLine("=============== End of training process ===============");

            var sample = new IrisData
            {
                SepalLength = 3.3f,
                SepalWidth  = 1.6f,
                PetalLength = 0.2f,
                PetalWidth  = 5.1f
            };

            var loadedModel = mlContext.Model.Load(modelPath, out _);
            var predictionEngine = mlContext.Model.CreatePredictionEngine<IrisData, IrisPrediction>(loadedModel);

            // Predict runs the whole pipeline on one object: the sample is concatenated and scaled
            // with the training ranges before distances are computed; its Label stays 0, which is
            // harmless since Label is not a feature.
            var prediction = predictionEngine.Predict(sample);

            Console.WriteLine("=============== Single Prediction ===============");
            Console.WriteLine($"Assigned cluster: {prediction.SelectedClusterId}");
            // Score holds one distance per centroid, so the length here is 3, matching
            // numberOfClusters.
            Console.WriteLine($"Distances vector length: {prediction.Distance.Length}");
            Console.WriteLine("Distances: " + string.Join(", ", prediction.Distance));
            Console.WriteLine("================================================");
        }

        private static void PrintClusteringMetrics(ClusteringMetrics m)
        {
            Console.WriteLine("=============== Clustering Metrics ===============");
            Console.WriteLine($"AverageDistance: {m.AverageDistance}");
            Console.WriteLine($"DaviesBouldinIndex: {m.DaviesBouldinIndex}");
            Console.WriteLine("==================================================");
        }

        /// <summary>
        /// Label codes 0, 1 and 2 get species names; any other code falls through to a generic
        /// "Label n" text.
        /// </summary>
        private static string SpeciesName(int label) => label switch
        {
            0 => "Iris-setosa",
            1 => "Iris-versicolor",
            2 => "Iris-virginica",
            _ => $"Label {label}"
        };

        private static void PlotTruthAndClusters(MLContext mlContext, IDataView fullData, ITransformer model)
        {
            // transform all data -> scored
            var scored = model.Transform(fullData);

            // reuseRowObject false gives each row its own object; with reuse, every list element
            // would be the same instance holding the last row.
            var rows = mlContext.Data
                .CreateEnumerable<IrisScoredRow>(scored, reuseRowObject: false)
                .ToList();

            // ---- Plot 1: true labels ----
            var p1 = new Plot(900, 600);

            // Float labels are truncated to int. Each group becomes its own scatter series so each
            // species gets a distinct color, and ordering by key keeps the legend order stable.
            foreach (var g in rows.GroupBy(r => (int)r.Label).OrderBy(g => g.Key))
            {
                var x = g.Select(r => (double)r.PetalLength).ToArray();
                var y = g.Select(r => (double)r.PetalWidth).ToArray();

                // lineWidth 0 draws markers only, with no lines joining points.
                p1.AddScatter(
                    xs: x, ys: y,
                    markerSize: 6f,
                    lineWidth: 0,
                    markerShape: MarkerShape.filledCircle,
                    lineStyle: LineStyle.Solid,
                    label: SpeciesName(g.Key));
            }

            p1.Title("Iris: prawdziwe gatunki (kolor = label)");
            p1.XLabel("PetalLength");
            p1.YLabel("PetalWidth");
            p1.Legend();

            string truthPng = Path.Combine(AppContext.BaseDirectory, "iris_truth.png");
            p1.SaveFig(truthPng);
            Console.WriteLine($"Zapisano: {truthPng}");


            // ---- Plot 2: KMeans clusters ----
            var p2 = new Plot(900, 600);

            // Only clusters that received at least one row get a series; KMeans cluster ids start
            // at 1.
            foreach (var g in rows.GroupBy(r => r.PredictedClusterId).OrderBy(g => g.Key))
            {
                var x = g.Select(r => (double)r.PetalLength).ToArray();
                var y = g.Select(r => (double)r.PetalWidth).ToArray();

                p2.AddScatter(
                    xs: x, ys: y,
                    markerSize: 6f,
                    lineWidth: 0,
                    markerShape: MarkerShape.filledCircle,
                    lineStyle: LineStyle.Solid,
                    label: $"Cluster {g.Key}");
            }

            p2.Title("Iris: KMeans (kolor = predicted cluster)");
            p2.XLabel("PetalLength");
            p2.YLabel("PetalWidth");
            p2.Legend();

            string clustersPng = Path.Combine(AppContext.BaseDirectory, "iris_clusters.png");
            p2.SaveFig(clustersPng);
            Console.WriteLine($"Zapisano: {clustersPng}");
        }

        /// <summary>
        /// Prints each cluster's most common species and purity, then a per-cluster table of
        /// species counts for ids 1 to k, then the share of rows matching their cluster's dominant
        /// species.
        /// </summary>
        private static void PrintMajorityVote(MLContext mlContext, IDataView scoredData, int k)
        {
            var rows = mlContext.Data.CreateEnumerable<IrisScoredRow>(scoredData, reuseRowObject: false).ToList();

            Console.WriteLine("=============== Majority vote: Cluster -> dominant species ===============");

            // Dominanta per cluster
            var clusterWinners = rows
                .GroupBy(r => r.PredictedClusterId)
                .OrderBy(g => g.Key)
                .Select(g =>
                {
                    var total = g.Count();

                    // najczęstszy label
                    var top = g.GroupBy(r => (int)r.Label)
                               .Select(h => new { Label = h.Key, Count = h.Count() })
                               .OrderByDescending(x => x.Count)
                               .First();

                    // Example: 48 setosa rows out of 50 in a cluster gives 0.96, printed as 96.0%
                    // by the P1 format.
                    var purity = (double)top.Count / total;

                    return new
                    {
                        Cluster = g.Key,
                        DominantLabel = top.Label,
                        DominantName = SpeciesName(top.Label),
                        DominantCount = top.Count,
                        Total = total,
                        Purity = purity
                    };
                })
                .ToList();

            foreach (var w in clusterWinners)
            {
                Console.WriteLine($"Cluster {w.Cluster}: {w.DominantName} ({w.DominantCount}/{w.Total}, purity={w.Purity:P1})");
            }

            Console.WriteLine("==========================================================================");
            Console.WriteLine();

            // ---- Cluster x Species counts ----
            Console.WriteLine("=============== Cluster x Species counts ===============");
            Console.WriteLine("Cluster | Setosa | Versicolor | Virginica | Total");
            Console.WriteLine("--------------------------------------------------");

            // Ids run from 1 to k, the range KMeans assigns; an empty cluster prints a row of
            // zeros, and labels outside 0 to 2 count only in Total.
            for (uint clusterId = 1; clusterId <= k; clusterId++)
            {
                var inCluster = rows.Where(r => r.PredictedClusterId == clusterId).ToList();

                int c0 = inCluster.Count(r => (int)r.Label == 0);
                int c1 = inCluster.Count(r => (int)r.Label == 1);
                int c2 = inCluster.Count(r => (int)r.Label == 2);
                int tot = inCluster.Count;

                Console.WriteLine($"{clusterId,7} | {c0,6} | {c1,10} | {c2,9} | {tot,5}");
            }
            Console.WriteLine("===============================================================================");
                // A row counts as correct when its species is its cluster's dominant one; e.g. 50
                // + 48 + 46 of 150 rows gives 96.00%. Two clusters may share a dominant species,
                // since nothing forces a one-to-one mapping.
                int majorityCorrect = clusterWinners.Sum(s => s.DominantCount);
                Console.WriteLine();
                Console.WriteLine($"Majority-vote accuracy: {(double)majorityCorrect / rows.Count:P2}");
                
        }
    }
}
