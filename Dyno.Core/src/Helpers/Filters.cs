namespace Dyno.Core.Helpers
{
    public class MovingAverageFilter : IFilter
    {
        public int Factor { get; set; }
        private Queue<decimal> Samples { get; set; } = new Queue<decimal>();

        public decimal FilterValue(decimal value)
        {
            //add new value
            Samples.Enqueue(value);

            //remove first (oldest) element
            if (Samples.Count > Factor)
                Samples.Dequeue();

            return Samples.Average(s => s);
        }
    }

    public class ExpSmoothingFilter : IFilter
    {
        private readonly int _factor;

        public ExpSmoothingFilter(int factor)
        {
            if (factor > 10)
                throw new ArgumentOutOfRangeException($"Filter factor for ExpSmoothing filter out of range!");

            _factor = factor;
        }

        private decimal PreviousValue { get; set; }

        public decimal FilterValue(decimal value)
        {
            var filteredVal = PreviousValue * _factor / 10 + value * (10 - _factor) / 10;

            // store filtered val for new filter iteration
            PreviousValue = filteredVal;

            return filteredVal;
        }
    }

    public class SmoothBidirectional
    {
        private readonly int _windowSize;

        public SmoothBidirectional(int windowSize)
        {
            _windowSize = windowSize;
        }

        public double[] Filter(IEnumerable<double> data)
        {
            var result = new double[data.Count()];
            var runningSum = 0.0;
            var k = 0;

            // filter the data from the beginning to the end

            for (var n = 0; n < result.Length; n++)
            {
                runningSum += data.ElementAt(n);

                if (k < _windowSize)
                {
                    k++;
                    result[n] += runningSum / k;
                }
                else
                {
                    runningSum -= data.ElementAt(n - _windowSize);
                    result[n] += runningSum / _windowSize;
                }
            }

            // filter the data from the end to the beginning

            runningSum = 0.0;
            k = 0;

            for (var n = result.Length - 1; n >= 0; n--)
            {
                runningSum += data.ElementAt(n);

                if (k < _windowSize)
                {
                    k++;
                    result[n] += runningSum / k;
                }
                else
                {
                    runningSum -= data.ElementAt(n + _windowSize);
                    result[n] += runningSum / _windowSize;
                }
            }

            // compute the average

            for (var n = 0; n < result.Length; n++)
                result[n] /= 2.0;

            return result;
        }
    }
}
