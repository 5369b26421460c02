/*
 * Input row for the iris file: column 0 is the numeric species label and columns 1 to 4 are the
 * four measurements, all read as floats.
 */
using Microsoft.ML.Data;

namespace Clustering_Iris.DataStructures
{
    public class IrisData
    {
        [LoadColumn(0)]
        public float Label { get; set; }

        [LoadColumn(1)]
        public float SepalLength { get; set; }

        [LoadColumn(2)]
        public float SepalWidth { get; set; }

        [LoadColumn(3)]
        public float PetalLength { get; set; }

        [LoadColumn(4)]
        public float PetalWidth { get; set; }
    }
}
