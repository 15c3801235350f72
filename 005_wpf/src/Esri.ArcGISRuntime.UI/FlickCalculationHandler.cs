/*
 * Holds the last ten drag samples (timestamp plus x and y delta) and turns them into a flick
 * velocity when the drag ends. Reset runs at each new press, and GetFlickSpeed returns a
 * time-weighted average in which later samples weigh more.
 */
using System.Collections.Generic;
using System.Windows;

namespace Esri.ArcGISRuntime.UI
{
    internal class FlickCalculationHandler
    {
        /// <summary>
        /// Never assigned, so it stays (0,0), meaning no flick.
        /// </summary>
        static Point s_DefaultPoint;
        private Queue<ManipulationState> _events = new Queue<ManipulationState>(10);
        private struct ManipulationState
        {
            public int Timestamp;
            public double DeltaTranslationX;
            public double DeltaTranslationY;
        }

        public void Reset()
        {
            _events.Clear();
        }

        public void Enqueue(int timestamp, double deltaX, double deltaY)
        {
            ManipulationState e = new ManipulationState() {Timestamp = timestamp, DeltaTranslationX = deltaX, DeltaTranslationY = deltaY };
            if (_events.Count == 10)
            {
                _events.Dequeue();
            }
            _events.Enqueue(e);
        }
        public Point GetFlickSpeed(int currentTime, int maxGestureAge)
        {
            ManipulationState[] states = _events.ToArray();
            if (states.Length <= 1)
            {
                return s_DefaultPoint;
            }
            // Age is measured from the oldest queued sample. For example, samples starting at 1000
            // with a release at 1150 and a limit of 100 give no flick.
            if (currentTime - states[0].Timestamp > maxGestureAge)
            {
                // too long ago
                return s_DefaultPoint;
            }

            int count = 0;
            double x = 0;
            double y = 0;
            double weight = 0;
            int lastTime = 0;
            foreach (ManipulationState s in states)
            {
                double dx = s.DeltaTranslationX;
                double dy = s.DeltaTranslationY;
                if (count > 0)
                {
                    int elapsedTime = s.Timestamp - lastTime;
                    if (elapsedTime == 0)
                    {
                        continue;
                    }

                    // The i-th kept sample contributes i times its delta divided by the time since
                    // the previous kept sample. The first sample only sets the start time, and
                    // samples with equal timestamps are skipped without raising count.
                    weight = (double)count / elapsedTime;
                    x += weight * dx;
                    y += weight * dy;
                }
                lastTime = s.Timestamp;
                count++;
            }
            if (count <= 1)
            {
                return s_DefaultPoint;
            }
            // Multiplying by 2/(n(n-1)) divides by 1+2+...+(n-1). For samples at 0, 10 and 20 with
            // x deltas 0, 5 and 10: 5/10 + 2*10/10 = 2.5, and 2.5/3 is about 0.83.
            weight = 2.0 / (count * (count - 1));
            x *= weight;
            y *= weight;
            return new Point(x, y);
        }
    }
}
