/*
 * Output row read from the prediction engine: the assigned cluster id and the distance to each
 * centroid.
 */
using Microsoft.ML.Data;

namespace IrisClustering.DataStructures
{
    class IrisPrediction
    {
        [ColumnName("PredictedLabel")]
        public uint SelectedClusterId { get; set; }

        [ColumnName("Score")]
        public float[] Distance { get; set; } = null!;
    }
}
