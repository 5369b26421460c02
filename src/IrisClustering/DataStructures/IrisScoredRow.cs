using Microsoft.ML.Data;

namespace IrisClustering.DataStructures
{
    /// <summary>
    /// Properties are matched to the scored columns by name. Only these four are read.
    /// </summary>
    class IrisScoredRow
    {
        public float Label { get; set; }          // prawdziwy gatunek
        public float PetalLength { get; set; }    // feature do wykresu
        public float PetalWidth { get; set; }     // feature do wykresu

        [ColumnName("PredictedLabel")]
        public uint PredictedClusterId { get; set; }      // klaster z KMeans
    }
}
