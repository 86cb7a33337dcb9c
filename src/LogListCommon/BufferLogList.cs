/*
 * Turns sampled log records into text lines and into GDI+ drawings: either a time trace or a
 * histogram of one record's samples. BufferLogList.SelectRecord loads a record by sorting its
 * samples into SortedBuffer and reading per-record frequency and scaling words. SetRangeValues,
 * DrawLogGraph, DrawTrace and DrawHistogram then work from that state and from display settings
 * shared statically through LogListCommon. DrawLogGraph lays out the plot in static fields, draws
 * the axes and the trace, and can overlay a second log's trace in green before reselecting this
 * log's record. Most subclasses only set an Id, title, units or smoothing; a few change the y-axis
 * labels or the record text, and ErrFreqList regroups its data into sorted count lines.
 */
using System.Drawing;

namespace LogListCommon
{
    public class BufferLogList : LogListCommon
    {
        /// <summary>
        /// Copy of the current record's samples in ascending order, rebuilt by SelectRecord. Its
        /// first and last entries give the blow-up range, and DrawHistogram bins it in that order.
        /// </summary>
        protected ushort[] SortedBuffer;
        /// <summary>
        /// Number of sample words per record (WordsPerEntry minus WordsPerHeader). SortedBuffer is
        /// reallocated only when this changes.
        /// </summary>
        protected ushort DataBufferWords;
        /// <summary>
        /// Layout values written by DrawLogGraph on every draw. Being static, they are shared by
        /// every BufferLogList instance, so another instance drawing in the same pass uses the same
        /// plot area.
        /// </summary>
        protected static int margin;
        protected static int yo;
        protected static int xwide;
        protected static int yhigh;
        protected static int xo;
        protected static int fontheight;
        protected static int digitwidth;
        /// <summary>
        /// Set by each ScaleYtoGraph call to say whether the last value had to be clamped to the
        /// bottom or top of the plot.
        /// </summary>
        protected bool OutOfRange;
        /// <summary>
        /// Counts subtracted from each sample before scaling. DrawTrace sets it to CountsAt0V when
        /// UnitsForDisplay is nonzero, and to zero otherwise.
        /// </summary>
        protected int TraceOffset;

        /// <summary>
        /// Drawing tools are static and shared by all instances; the constructor resets the pen
        /// widths each time an instance is made.
        /// </summary>
        protected static Pen RedPen = new Pen(Color.Red);
        protected static Pen BlackPen = new Pen(Color.Black);
        protected static Pen GreenPen = new Pen(Color.Green);
        protected static SolidBrush WhiteBrush = new SolidBrush(Color.White);
        protected static SolidBrush BlackBrush = new SolidBrush(Color.Black);
        protected static Font drawFont = new Font("Arial", 8f);

        public BufferLogList(LogListInterfaces.LogData l) : base(l)
        {
            InitBufferLogListDisplay();
            // Zero forces the first SelectRecord to allocate SortedBuffer.
            DataBufferWords = 0;
        }

        private void InitBufferLogListDisplay()
        {
            BlackPen.Width = 1f;
            RedPen.Width = 1f;
            GreenPen.Width = 1f;
            TimeLinked = true;
        }

        /// <summary>
        /// Setting the index also reloads the record's scaling and sorted samples. The display
        /// range is recomputed only when the list is on screen.
        /// </summary>
        public override int RecordIndex
        {
            set
            {
                CurrentRecordIndex = value;
                SelectRecord(CurrentRecordIndex);
                if (IsDisplayed)
                    SetRangeValues();
            }
        }

        public override LogListInterfaces.DisplayRangeType RangeType
        {
            set
            {
                // The range type is static on LogListCommon, so changing it here affects every
                // list. The range values are recomputed from this list's current record.
                LogListCommon.RangeTypeForDisplay = value;
                SetRangeValues();
            }
        }

        /// <summary>
        /// Makes index the current record: sorts its samples, then reads the frequency and scaling
        /// words that follow the base data. Does nothing when no records have been read. The
        /// drawing methods depend on this having run for the record they draw, which is why
        /// DrawTrace calls it first.
        /// </summary>
        public override void SelectRecord(int index)
        {
            if (CountRead == 0)
                return;
            CurrentRecordIndex = index;
            // Reallocate only when the entry size changed, so repeated selections reuse the
            // buffer.
            if (DataBufferWords != WordsPerEntry - WordsPerHeader)
            {
                DataBufferWords = (ushort)(WordsPerEntry - WordsPerHeader);
                SortedBuffer = new ushort[DataBufferWords];
            }

            LogListInterfaces.LogRecord record = Records[CurrentRecordIndex];

            // insertion sort of the samples, used for histogram and blow-up ranges
            for (ushort word = 0; word < DataBufferWords; word++)
            {
                // Each sample is shifted into place among those already sorted; e.g. samples 5, 2,
                // 9 give 5, then 2 5, then 2 5 9.
                ushort value = record.data[word + WordsPerHeader];
                ushort position = word;
                while (position > 0 && SortedBuffer[position - 1] > value)
                {
                    SortedBuffer[position] = SortedBuffer[position - 1];
                    position--;
                }
                SortedBuffer[position] = value;
            }

            // Custom words are read in a fixed order: frequency in Hz, units per 10 V, counts per
            // 10 V, then signed counts at 0 V. The offset advances past each one.
            ushort offset = StartOfCustomData(record);
            Hz = record.data[offset++];
            UnitsPer10V = record.data[offset++];
            CountsPer10V = record.data[offset++];
            CountsAt0V = (short)record.data[offset++];
            // When bit 4096 of Fields is set, a further word supplies the high 16 bits of
            // CountsPer10V; e.g. words 34464 and 1 give 34464 + 65536 = 100000.
            if ((Fields & 4096u) != 0)
                CountsPer10V |= record.data[offset++] << 16;

            // A stored zero scale is replaced from the owner's parameter list according to which
            // log this is. For the voltage logs the kV scaling is halved when the generator type
            // is 'B'. Logs not listed keep zero.
            if (UnitsPer10V == 0)
            {
                switch (Index)
                {
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE:
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_ANODE_VOLTAGE:
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE_DEMAND:
                        UnitsPer10V = Owner.ParameterList.kVScaling;
                        if (Owner.ParameterList.GeneratorTypeChar == 'B')
                            UnitsPer10V /= 2;
                        break;
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_CURRENT:
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_ANODE_CURRENT:
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_CURRENT_DEMAND:
                        UnitsPer10V = Owner.ParameterList.mAScaling;
                        break;
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_POT_V:
                        UnitsPer10V = Owner.ParameterList.MaxkV;
                        break;
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_POT_I:
                        UnitsPer10V = Owner.ParameterList.MaxmA;
                        break;
                    case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_POT_T:
                        UnitsPer10V = Owner.ParameterList.MaxTimePot;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the shared display window in counts. Normal shows 0 to CountsPer10V. Blow-up spans
        /// exactly the current record's smallest to largest sample; e.g. samples from 1200 to 1300
        /// give base 1200 and range 101. Expanded keeps the existing base and range but caps each
        /// at CountsPer10V. Blow-up reads SortedBuffer, so a record must have been selected first.
        /// </summary>
        protected void SetRangeValues()
        {
            LogListCommon.MaxRangeOfDisplay = CountsPer10V;
            switch (LogListCommon.RangeTypeForDisplay)
            {
                case LogListInterfaces.DisplayRangeType.DISPLAY_RANGE_NORMAL:
                    LogListCommon.BaseOfDisplay = 0;
                    LogListCommon.RangeOfDisplay = CountsPer10V;
                    break;
                case LogListInterfaces.DisplayRangeType.DISPLAY_RANGE_BLOW_UP:
                    LogListCommon.BaseOfDisplay = SortedBuffer[0];
                    LogListCommon.RangeOfDisplay = SortedBuffer[DataBufferWords - 1] - SortedBuffer[0] + 1;
                    break;
                case LogListInterfaces.DisplayRangeType.DISPLAY_RANGE_EXPANDED:
                    if (LogListCommon.BaseOfDisplay > CountsPer10V)
                        LogListCommon.BaseOfDisplay = CountsPer10V;
                    if (LogListCommon.RangeOfDisplay > CountsPer10V)
                        LogListCommon.RangeOfDisplay = CountsPer10V;
                    break;
            }
        }

        public override string RecordString(LogListInterfaces.LogRecord lr)
        {
            // With Fields bit 256 set, the first custom word is appended as a frequency;
            // SelectRecord reads this same word as Hz. The line starts with the record's 1-based
            // position in Records.
            string frequency = (Fields & 256u) != 0 ? string.Format(" {0}Hz", lr.data[StartOfCustomData(lr)]) : "";
            return (System.Array.IndexOf(Records, lr) + 1).ToString() + " " + base.RecordString(lr) + frequency;
        }

        /// <summary>
        /// Draws the current record into rectangle r. Layout is measured from the font: margin is
        /// the width of a colon, and five digit widths are kept on the right for y labels. So xo is
        /// the right edge of the plot where the y axis sits, and yo is the baseline one text row
        /// above the bottom.
        /// </summary>
        public override void DrawLogGraph(Graphics g, Rectangle r)
        {
            g.PageUnit = GraphicsUnit.Pixel;
            g.FillRectangle(WhiteBrush, r);
            margin = (int)g.MeasureString(":", drawFont).Width;
            fontheight = (int)g.MeasureString(":", drawFont).Height;
            digitwidth = (int)g.MeasureString("8", drawFont).Width;
            xwide = r.Width - 2 * margin - 5 * digitwidth;
            yhigh = r.Height - 2 * margin - fontheight;
            xo = r.X + margin + xwide;
            yo = r.Y + r.Height - fontheight + 1;

            // With no records read, only a centred message is drawn.
            if (CountRead == 0)
            {
                string text = "No Data";
                g.DrawString(text, drawFont, BlackBrush,
                    (r.Width - (int)g.MeasureString(text, drawFont).Width) / 2,
                    (r.Height - (int)g.MeasureString(text, drawFont).Height) / 2);
                return;
            }

            LogListInterfaces.LogRecord record = Records[RecordIndex];
            // Histogram mode replaces the trace and the axes entirely.
            if (LogListCommon.TypeOfDisplay == LogListInterfaces.DisplayAs.DISPLAY_AS_HISTOGRAM)
            {
                DrawHistogram(g, record);
                return;
            }

            // Pixel scaling is published statically for other code. E.g. yhigh 200, CountsPer10V
            // 4000 and range 1000 give 800 pixels per 10 V, and a base of 500 counts then gives a
            // pixel base of 100.
            LogListCommon.PixelsPer10V = yhigh * CountsPer10V / LogListCommon.RangeOfDisplay;
            LogListCommon.PixelBase = (int)((long)LogListCommon.BaseOfDisplay * LogListCommon.PixelsPer10V / CountsPer10V);
            DrawAxes(g);
            DrawTrace(g, BlackPen, CurrentRecordIndex, LogListCommon.RangeOfDisplay, LogListCommon.BaseOfDisplay);

            // Optional overlay from the main form, drawn in green over the same plot area.
            var extraLog = MainNamespace.MainForm.ExtraTraceLog;
            if (extraLog != null)
            {
                // Saved so the final SelectRecord can restore CurrentRecordIndex, SortedBuffer and
                // the scaling fields after the overlay is drawn.
                int shownRecordIndex = CurrentRecordIndex;
                // When UnitsForDisplay is zero and both logs share a unit name, this log's count
                // window is converted to units and then into the overlay's counts, so equal
                // physical values line up. E.g. this log with 4000 counts and 150 units per 10 V,
                // and an overlay with 2000 counts and 150 units, turn range 4000 into
                // 4000*2000*150/(150*4000) = 2000. The overlay record is selected first so that
                // its scaling fields match that record.
                if (LogListCommon.UnitsForDisplay == 0 && extraLog.UnitsName == UnitsName)
                {
                    // rescale the overlay trace into this trace's units
                    extraLog.SelectRecord(MainNamespace.MainForm.ExtraTraceRecordIndex);
                    long divisor = (long)extraLog.UnitsPer10V * CountsPer10V;
                    int extraRange = (int)((long)LogListCommon.RangeOfDisplay * extraLog.CountsPer10V * (long)UnitsPer10V / divisor);
                    int extraFloor = (int)((long)LogListCommon.BaseOfDisplay * extraLog.CountsPer10V * (long)UnitsPer10V / divisor);
                    extraLog.DrawTrace(g, GreenPen, MainNamespace.MainForm.ExtraTraceRecordIndex, extraRange, extraFloor);
                }
                else
                {
                    // Otherwise the overlay is drawn with this log's raw count window.
                    extraLog.DrawTrace(g, GreenPen, MainNamespace.MainForm.ExtraTraceRecordIndex, LogListCommon.RangeOfDisplay, LogListCommon.BaseOfDisplay);
                }
                SelectRecord(shownRecordIndex);     // the overlay may be another record of this log
            }
        }

        /// <summary>
        /// Picks a tick step for an axis spanning count units, growing as the span grows; e.g. 45
        /// gives 10, for ticks at 10, 20, 30 and 40. Spans of 3000 and more all use 1000.
        /// </summary>
        protected int PerTick(int count)
        {
            if (count <= 5) return 1;
            if (count <= 14) return 2;
            if (count <= 29) return 5;
            if (count <= 59) return 10;
            if (count <= 149) return 20;
            if (count <= 299) return 50;
            if (count <= 599) return 100;
            if (count <= 1499) return 200;
            if (count <= 2999) return 500;
            return 1000;
        }

        /// <summary>
        /// Default y labels in raw counts: three ticks at the baseline, the middle and the top,
        /// labelled base, base plus half the range, and base plus the range. E.g. base 0 and range
        /// 4000 give 0, 2000 and 4000.
        /// </summary>
        protected virtual void AnnotateYAxis(Graphics g)
        {
            for (int step = 0; step <= 2; step++)
            {
                int y = yo - yhigh / 2 * step;
                g.DrawLine(BlackPen, xo, y, xo + margin, y);
                string label = (LogListCommon.BaseOfDisplay + step * LogListCommon.RangeOfDisplay / 2).ToString();
                g.DrawString(label, drawFont, BlackBrush, xo + margin, y - fontheight / 2);
            }
        }

        /// <summary>
        /// Maps a count to a height in pixels above the baseline after removing TraceOffset. Values
        /// below floor clamp to 0, and values at or above floor plus range clamp to yhigh; both
        /// cases set OutOfRange. E.g. yhigh 300, floor 200, range 1000 and n 700 give 300*500/1000
        /// = 150.
        /// </summary>
        protected int ScaleYtoGraph(int n, int range, int floor)
        {
            n -= TraceOffset;
            if (n < floor)
            {
                OutOfRange = true;
                return 0;
            }
            n -= floor;
            if (n >= range)
            {
                OutOfRange = true;
                return yhigh;
            }
            OutOfRange = false;
            return yhigh * n / range;
        }

        /// <summary>
        /// Draws the time axis under the plot, with ticks counted leftward from the y axis at xo.
        /// Spans under 3 seconds are labelled in milliseconds. E.g. 2000 points at 100 Hz span 20 s
        /// and PerTick gives 5, so there is a tick every 500 points labelled 5, 10, 15 sec. 500
        /// points at 1000 Hz give 0 s, so 500 ms with step 100 and ticks every 100 points labelled
        /// 100 to 400.
        /// </summary>
        protected void DrawAxes(Graphics g)
        {
            int points = WordsPerEntry - WordsPerHeader;
            if (Hz != 0)
            {
                bool inSeconds = true;
                int span = points / Hz;
                if (span < 3)
                {
                    inSeconds = false;
                    span = points * 1000 / Hz;
                }
                int perTick = PerTick(span);
                int pointsPerTick = perTick * Hz;
                // In the millisecond case, the step is converted from milliseconds back to sample
                // points.
                if (!inSeconds)
                    pointsPerTick /= 1000;
                for (int tick = 1; tick * pointsPerTick < points; tick++)
                {
                    int x = xo - xwide * tick * pointsPerTick / points;
                    g.DrawLine(BlackPen, x, yo, x, yo + margin);
                    g.DrawString((tick * perTick).ToString(), drawFont, BlackBrush, x - margin, yo);
                }
                g.DrawString(inSeconds ? "sec" : "ms", drawFont, BlackBrush, xo - xwide, yo);
            }
            else
            {
                // Without a frequency no time scale can be built, but the y labels and both axis
                // lines are still drawn.
                g.DrawString("Frequency corrupt", drawFont, BlackBrush, xo - xwide, yo);
            }
            AnnotateYAxis(g);
            g.DrawLine(BlackPen, xo - xwide, yo, xo, yo);
            g.DrawLine(BlackPen, xo, yo, xo, yo - yhigh);
        }

        /// <summary>
        /// Selects the given record, then draws it right to left as joined segments, from the last
        /// sample near xo to the first near the left edge. Any segment with either end clamped out
        /// of range is drawn red instead of in pen.
        /// </summary>
        public override void DrawTrace(Graphics g, Pen pen, int recordIndex, int range, int floor)
        {
            SelectRecord(recordIndex);
            ushort[] data = Records[CurrentRecordIndex].data;
            int points = WordsPerEntry - WordsPerHeader;
            // The smoothing window holds a tenth of a second of samples, e.g. 100 at 1000 Hz.
            // Below 10 Hz it is zero and smoothing is off.
            int smoothSpan = Hz / 10;
            int lastX = xo;
            TraceOffset = LogListCommon.UnitsForDisplay != 0 ? CountsAt0V : 0;
            // The trace starts at xo from the raw last sample, even when smoothing is on.
            int lastY = yo - ScaleYtoGraph(data[WordsPerHeader + points - 1], range, floor);
            bool lastOutOfRange = OutOfRange;

            for (int point = points - 1; point >= 0; point--)
            {
                ushort value = data[WordsPerHeader + point];
                // Smoothing replaces each sample with the mean of itself and the smoothSpan minus
                // one samples before it. The first smoothSpan points have too few predecessors and
                // are skipped, so the trace stops short on the left.
                if (LogListCommon.SmoothDisplay && CanSmooth && smoothSpan > 0)
                {
                    if (point < smoothSpan)
                        continue;
                    int sum = value;
                    for (int t = 1; t < smoothSpan; t++)
                        sum += data[WordsPerHeader + point - t];
                    value = (ushort)(sum / smoothSpan);
                }
                int height = ScaleYtoGraph(value, range, floor);
                // Sample positions are spread across xwide pixels from the left edge of the plot.
                int x = xo - xwide + xwide * (point - 1) / points;
                g.DrawLine(OutOfRange || lastOutOfRange ? RedPen : pen, lastX, lastY, x, yo - height);
                lastX = x;
                lastY = yo - height;
                lastOutOfRange = OutOfRange;
            }
        }

        /// <summary>
        /// Counts the current record's samples inside the display window and draws them as bars,
        /// with a caption giving the record number, the count and its percentage of all samples.
        /// Relies on SortedBuffer, so the samples are binned in ascending order.
        /// </summary>
        protected void DrawHistogram(Graphics g, LogListInterfaces.LogRecord lr)
        {
            // first ends at the first sample not below the base, and last ends one past the final
            // sample not above base plus range, so the window includes both ends.
            ushort first = 0;
            while (first < DataBufferWords && SortedBuffer[first] < LogListCommon.BaseOfDisplay)
                first++;
            ushort last = DataBufferWords;
            while (last > 0 && SortedBuffer[last - 1] > LogListCommon.BaseOfDisplay + LogListCommon.RangeOfDisplay)
                last--;
            ushort count = (ushort)(last - first);
            g.DrawString((RecordIndex + 1).ToString() + " " + count.ToString() + "points " + (count * 100L / DataBufferWords).ToString() + "%", drawFont, BlackBrush, 0f, 0f);

            ushort barWidth = 1;
            ushort countsPerBar = 1;
            // If the range has more counts than there are pixels, each one-pixel bar covers the
            // rounded-up share; e.g. range 1000 over 400 pixels gives 3 counts per bar and 400
            // bars. Otherwise there is one bar per count, each xwide / range pixels wide.
            ushort bars = (ushort)LogListCommon.RangeOfDisplay;
            if (LogListCommon.RangeOfDisplay > xwide)
            {
                countsPerBar = (ushort)((LogListCommon.RangeOfDisplay + xwide - 1) / xwide);
                bars = (ushort)xwide;
            }
            else
            {
                barWidth = (ushort)(xwide / LogListCommon.RangeOfDisplay);
            }

            ushort[] heights = new ushort[bars];
            for (ushort bar = 0; bar < bars; bar++)
                heights[bar] = 0;

            ushort currentBar = 0;
            // Walking the sorted samples, the bar index only moves forward: while a sample exceeds
            // the current bar's top, the top rises by countsPerBar.
            ushort barTop = (ushort)(LogListCommon.BaseOfDisplay + countsPerBar);
            for (ushort sample = first; sample < last; sample++)
            {
                while (SortedBuffer[sample] > barTop)
                {
                    barTop += countsPerBar;
                    currentBar++;
                }
                heights[currentBar]++;
            }

            ushort highest = 0;
            for (ushort bar = 0; bar < bars; bar++)
            {
                if (heights[bar] > highest)
                    highest = heights[bar];
            }

            // Bars are scaled so the tallest reaches yhigh minus one text row. An empty window
            // draws nothing below the caption.
            if (highest != 0)
            {
                Rectangle rect = default(Rectangle);
                for (ushort bar = 0; bar < bars; bar++)
                {
                    // Bars are right-aligned against the y axis at xo, with bar 0 furthest left.
                    rect.X = xo - (bars - bar) * barWidth;
                    rect.Width = barWidth;
                    rect.Height = (yhigh - fontheight) * heights[bar] / highest;
                    rect.Y = yo - rect.Height;
                    g.FillRectangle(BlackBrush, rect);
                }
                // Two x labels mark the left and right ends of the bars with base and base plus
                // range.
                for (ushort tick = 0; tick < 2; tick++)
                {
                    int x = xo - (1 - tick) * barWidth * bars;
                    g.DrawLine(BlackPen, x, yo, x, yo + margin);
                    g.DrawString((LogListCommon.BaseOfDisplay + tick * LogListCommon.RangeOfDisplay).ToString(), drawFont, BlackBrush, x + 2, yo);
                }
            }
        }

        /// <summary>
        /// Labels the y axis in engineering units instead of counts. unitScaling is the number of
        /// units per CountsPer10V counts, so the window converts to unitsRange units for PerTick.
        /// Labels climb by the step until a value reaches the top, and a value below the base
        /// clamps onto the baseline. E.g. scaling 150, 4000 counts, base 0 and range 4000 give 150
        /// units and step 50, so labels 0, 50 and 100 are drawn; 150 maps exactly to the top,
        /// counts as out of range and ends the loop.
        /// </summary>
        protected void AnnotateYAxis(Graphics g, int unitScaling)
        {
            int unitsRange = unitScaling * LogListCommon.RangeOfDisplay / CountsPer10V;
            int perTick = PerTick(unitsRange);
            if (perTick == 0)
                return;
            int value = unitScaling * LogListCommon.BaseOfDisplay / CountsPer10V;
            // Integer division rounds the start down to a multiple of the step; e.g. base 130
            // units with step 50 starts at 100.
            value = value / perTick * perTick;
            while (true)
            {
                int y = yo - ScaleYtoGraph(value * CountsPer10V / unitScaling, LogListCommon.RangeOfDisplay, LogListCommon.BaseOfDisplay);
                if (OutOfRange && y < yo)
                    break;
                g.DrawLine(BlackPen, xo, y, xo + margin, y);
                g.DrawString(value.ToString(), drawFont, BlackBrush, xo + margin, y - fontheight / 2);
                value += perTick;
            }
        }
    }

    /// <summary>
    /// Base for the kV lists below. Each subclass constructor runs after this one, so it overwrites
    /// the Id, title and units set here.
    /// </summary>
    public class kVList : BufferLogList
    {
        public kVList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'V';
            InitkVListDisplay();
        }

        private void InitkVListDisplay()
        {
            ListTitle = "kV Cathode";
            UnitsName = "kV";
        }

        /// <summary>
        /// The whole annotation is skipped when CountsPer10V is zero, because the units path
        /// divides by it. When UnitsForDisplay is zero, labels use a tenth of UnitsPer10V as the
        /// scaling; otherwise they are in counts.
        /// </summary>
        protected override void AnnotateYAxis(Graphics g)
        {
            if (CountsPer10V == 0)
                return;
            if (LogListCommon.UnitsForDisplay != 0)
                base.AnnotateYAxis(g);
            else
                AnnotateYAxis(g, (int)(UnitsPer10V / 10));
        }
    }

    public class mAList : BufferLogList
    {
        public mAList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'I';
            InitmAListDisplay();
        }

        private void InitmAListDisplay()
        {
            ListTitle = "mA Cathode";
            UnitsName = "mA";
        }

        /// <summary>
        /// Same choice as the kV list, but the scaling passed is a hundredth of UnitsPer10V.
        /// </summary>
        protected override void AnnotateYAxis(Graphics g)
        {
            if (CountsPer10V == 0)
                return;
            if (LogListCommon.UnitsForDisplay != 0)
                base.AnnotateYAxis(g);
            else
                AnnotateYAxis(g, (int)(UnitsPer10V / 100));
        }
    }

    public class MainsList : BufferLogList
    {
        public MainsList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'M';
            InitMainsListDisplay();
        }

        private void InitMainsListDisplay()
        {
            ListTitle = "Mains";
            UnitsName = "Voltage";
        }
    }

    public class DoseList : BufferLogList
    {
        public DoseList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'D';
            InitDoseListDisplay();
        }

        private void InitDoseListDisplay()
        {
            ListTitle = "Dose Calculations";
            UnitsName = "Dose";
        }
    }

    public class FilamentCurrentList : BufferLogList
    {
        public FilamentCurrentList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'H';
            InitFilamentCurrentListDisplay();
        }

        private void InitFilamentCurrentListDisplay()
        {
            ListTitle = "Filament Current";
            UnitsName = "mA";
        }

        /// <summary>
        /// Same choice again, with UnitsPer10V passed unchanged as the scaling.
        /// </summary>
        protected override void AnnotateYAxis(Graphics g)
        {
            if (CountsPer10V == 0)
                return;
            if (LogListCommon.UnitsForDisplay != 0)
                base.AnnotateYAxis(g);
            else
                AnnotateYAxis(g, (int)UnitsPer10V);
        }
    }

    public class kVAnodeList : kVList
    {
        public kVAnodeList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'v';
            InitkVAnodeListDisplay();
        }

        private void InitkVAnodeListDisplay()
        {
            ListTitle = "kV Anode";
            UnitsName = "kV";
        }
    }

    public class mAAnodeList : mAList
    {
        public mAAnodeList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'i';
            InitmAAnodeListDisplay();
        }

        private void InitmAAnodeListDisplay()
        {
            Id = 'i';
            ListTitle = "mA Anode";
            UnitsName = "mA";
        }
    }

    public class kVDemandList : kVList
    {
        public kVDemandList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'k';
            InitkVDemandListDisplay();
        }

        private void InitkVDemandListDisplay()
        {
            ListTitle = "kV Demand";
        }
    }

    public class mADemandList : mAList
    {
        public mADemandList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'm';
            InitmADemandListDisplay();
        }

        private void InitmADemandListDisplay()
        {
            ListTitle = "mA Demand";
        }
    }

    public class kVPotList : kVList
    {
        public kVPotList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'p';
            InitkVPotListDisplay();
        }

        private void InitkVPotListDisplay()
        {
            ListTitle = "kV Pot";
        }
    }

    public class mAPotList : mAList
    {
        public mAPotList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'q';
            InitmAPotListDisplay();
        }

        private void InitmAPotListDisplay()
        {
            ListTitle = "mA Pot";
        }
    }

    public class TimePotList : BufferLogList
    {
        public TimePotList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'r';
            InitTimePotListDisplay();
        }

        private void InitTimePotListDisplay()
        {
            ListTitle = "Time Pot";
            UnitsName = "Ticks";
        }
    }

    public class FilamentVoltageList : BufferLogList
    {
        public FilamentVoltageList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'h';
            InitFilamentVoltageListDisplay();
        }

        private void InitFilamentVoltageListDisplay()
        {
            ListTitle = "Filament Voltage";
            UnitsName = "mV";
        }
    }

    public class GridVoltageList : BufferLogList
    {
        public GridVoltageList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'g';
            InitGridVoltageListDisplay();
        }

        private void InitGridVoltageListDisplay()
        {
            ListTitle = "Grid Voltage";
            UnitsName = "V";
        }
    }

    public class FilamentDemandList : BufferLogList
    {
        public FilamentDemandList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'f';
            InitFilamentDemandListDisplay();
        }

        private void InitFilamentDemandListDisplay()
        {
            ListTitle = "Filament Demand";
            UnitsName = "mV";
        }
    }

    public class kVHighBoundList : kVList
    {
        public kVHighBoundList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'U';
            InitkVHighBoundListDisplay();
        }

        private void InitkVHighBoundListDisplay()
        {
            ListTitle = "kV High bound";
            // Bound values are drawn unsmoothed, because DrawTrace checks CanSmooth before
            // averaging.
            CanSmooth = false;
        }
    }

    public class kVLowBoundList : kVList
    {
        public kVLowBoundList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'L';
            InitkVLowBoundListDisplay();
        }

        private void InitkVLowBoundListDisplay()
        {
            ListTitle = "kV Low bound";
            CanSmooth = false;
        }
    }

    public class mAHighBoundList : mAList
    {
        public mAHighBoundList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'u';
            InitmAHighBoundListDisplay();
        }

        private void InitmAHighBoundListDisplay()
        {
            ListTitle = "mA High bound";
            CanSmooth = false;
        }
    }

    public class mALowBoundList : mAList
    {
        public mALowBoundList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'l';
            InitmALowBoundListDisplay();
        }

        private void InitmALowBoundListDisplay()
        {
            ListTitle = "mA Low bound";
            CanSmooth = false;
        }
    }

    public class CharacterBufferList : BufferLogList
    {
        public CharacterBufferList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 's';
            InitCharacterBufferListDisplay();
        }

        private void InitCharacterBufferListDisplay()
        {
            ListTitle = "Character Buffers";
            CanSmooth = false;
        }

        /// <summary>
        /// Appends the first custom data word as a port number after the 1-based record position.
        /// </summary>
        public override string RecordString(LogListInterfaces.LogRecord lr)
        {
            ushort offset = StartOfCustomData(lr);
            return (System.Array.IndexOf(Records, lr) + 1).ToString() + " " + base.RecordString(lr) + string.Format(" Port {0}", lr.data[offset]);
        }
    }

    public class EventBufferList : BufferLogList
    {
        public EventBufferList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'S';
            InitEventBufferListDisplay();
        }

        private void InitEventBufferListDisplay()
        {
            ListTitle = "Events";
            CanSmooth = false;
        }
    }

    /// <summary>
    /// Derives from LogListCommon rather than BufferLogList, so none of the trace or histogram
    /// drawing above applies.
    /// </summary>
    public class CPUADCRefList : LogListCommon
    {
        public CPUADCRefList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'a';
        }
    }

    public class kVDACList : kVList
    {
        public kVDACList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'X';
            InitkVDACListDisplay();
        }

        private void InitkVDACListDisplay()
        {
            ListTitle = "kV DAC";
            CanSmooth = false;
        }
    }

    public class mADACList : mAList
    {
        public mADACList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'x';
            InitmADACListDisplay();
        }

        private void InitmADACListDisplay()
        {
            ListTitle = "mA DAC";
            CanSmooth = false;
        }
    }

    public class WarmList : LogListCommon
    {
        public WarmList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'W';
            InitWarmListDisplay();
        }

        private void InitWarmListDisplay()
        {
            ListTitle = "Warmup Log";
        }

        /// <summary>
        /// Adds a column heading for each optional field present, in the order RecordString writes
        /// them: time, power, then type.
        /// </summary>
        public override string RecordHeaderString()
        {
            string header = base.RecordHeaderString();
            if ((Fields & 1024u) != 0)
                header += " Time On";
            if ((Fields & 256u) != 0)
                header += "  Pwr";
            if ((Fields & 2048u) != 0)
                header += " Prg  Act Type";
            return header;
        }

        /// <summary>
        /// Reads optional words in a fixed order through ldata, which advances once per word
        /// present: power (bit 256), a high time word (bit 512), a low time word (bit 1024), then a
        /// type word (bit 2048). Power is read first but printed after the time, to match the
        /// header.
        /// </summary>
        public override string RecordString(LogListInterfaces.LogRecord lr)
        {
            string text = base.RecordString(lr);
            ushort power = 0;
            if ((Fields & 256u) != 0)
                power = lr.data[ldata++];

            uint time = 0;
            // One high word counts as 60000 of the low word's units; after the sum is divided by
            // 10, the result is taken as seconds. E.g. high 1 and low 600 give 60600, then 6060 s,
            // shown as 1:41:00.
            if ((Fields & 512u) != 0)
                time = lr.data[ldata++] * 60000u;

            // Time is shown only when bit 1024 is set; a high word alone is read but not printed.
            if ((Fields & 1024u) != 0)
            {
                time += lr.data[ldata++];
                time /= 10;
                ushort seconds = (ushort)(time % 60);
                time /= 60;
                ushort minutes = (ushort)(time % 60);
                time /= 60;
                text += string.Format(" {0,1:0}:", time);
                text += minutes.ToString("00");
                text += ":";
                text += seconds.ToString("00");
            }

            if ((Fields & 256u) != 0)
            {
                text += " ";
                text += Percentage(power);
            }

            if ((Fields & 2048u) != 0)
            {
                // In the type word, the low two bits follow the text 10, bits 2 and 3 select the
                // state shown, bit 4 chooses EXP or LIN, and bits 6 and 7 add FINE and CERAMIC.
                ushort type = lr.data[ldata++];
                text += string.Format(" 10{0}", type & 3);
                switch ((LogDefs.WarmupTypeBits)(type & 12))
                {
                    case LogDefs.WarmupTypeBits.ELLADOR_LOG_WARMUP_BITSHIFT_PROGRAM:
                        text += "   ON";
                        break;
                    case LogDefs.WarmupTypeBits.ELLADOR_LOG_WARMUP_EVENT_SET_BACK:
                        text += " BACK";
                        break;
                    case LogDefs.WarmupTypeBits.ELLADOR_LOG_WARMUP_EVENT_COMPLETE:
                        text += " DONE";
                        break;
                    case LogDefs.WarmupTypeBits.ELLADOR_LOG_WARMUP_BITMASK_EVENT:
                        text += " NONE";
                        break;
                    default:
                        text += "  ???";
                        break;
                }
                text += (type & 16) != 0 ? " EXP" : " LIN";
                if ((type & 64) != 0)
                    text += " FINE";
                if ((type & 128) != 0)
                    text += " CERAMIC";
            }
            return text;
        }
    }

    public class ErrorList : LogListCommon
    {
        public ErrorList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'E';
            InitErrorListDisplay();
        }

        private void InitErrorListDisplay()
        {
            ListTitle = "Error Log";
            // Error records are marked time linked, as the buffer lists are.
            TimeLinked = true;
        }
    }

    public class ErrFreqList : LogListCommon
    {
        public ErrFreqList(LogListInterfaces.LogData l) : base(l)
        {
            Id = 'F';
            InitErrFreqListDisplay();
        }

        private void InitErrFreqListDisplay()
        {
            ListTitle = "Error Frequency";
        }

        /// <summary>
        /// Once the last chunk is in (no words remain and every record is read), the raw record is
        /// converted into sorted lines.
        /// </summary>
        public override void LoadDataChunk(ComPorts.ComPort serial)
        {
            base.LoadDataChunk(serial);
            if (WordsToRead == 0 && Count == CountRead)
                SortLines();
        }

        /// <summary>
        /// Rebuilds the log as one line per nonzero word of the first record. Each line holds the
        /// count and the word's position within that record, header words included, and
        /// RecordString passes that position to GetErrorString. The lines end up sorted by count,
        /// largest first. Afterwards the entry layout describes these two-word lines, and Fields is
        /// set to 320 to mark the conversion.
        /// </summary>
        protected virtual void SortLines()
        {
            // already converted into count/error lines
            if (Fields == 320u)
                return;

            // A first pass counts the nonzero words so the array can be sized exactly; a second
            // pass fills it.
            ushort used = 0;
            for (ushort word = WordsPerHeader; word < WordsPerEntry; word++)
            {
                if (Records[0].data[word] != 0)
                    used++;
            }

            LogListInterfaces.LogRecord[] lines = null;
            if (used > 0)
            {
                lines = new LogListInterfaces.LogRecord[used];
                used = 0;
                for (ushort word = WordsPerHeader; word < WordsPerEntry; word++)
                {
                    if (Records[0].data[word] != 0)
                    {
                        lines[used] = new LogListInterfaces.LogRecord();
                        lines[used].data = new ushort[2];
                        lines[used].data[0] = Records[0].data[word];
                        lines[used].data[1] = word;
                        used++;
                    }
                }

                // move the smallest count to the end, leaving the list in descending order
                for (ushort last = (ushort)(used - 1); last > 0; last--)
                {
                    ushort smallest = 65535;
                    ushort smallestIndex = 0;
                    for (ushort line = 0; line <= last; line++)
                    {
                        if (lines[line].data[0] <= smallest)
                        {
                            smallestIndex = line;
                            smallest = lines[line].data[0];
                        }
                    }
                    if (smallestIndex != last)
                    {
                        LogListInterfaces.LogRecord swap = lines[smallestIndex];
                        lines[smallestIndex] = lines[last];
                        lines[last] = swap;
                    }
                }
            }

            // When no word was nonzero, Records becomes null and both counts become zero.
            Records = lines;
            Count = used;
            CountRead = used;
            WordsToRead = 0;
            WordsPerEntry = 2;
            WordsPerHeader = 2;
            ExtraWords = 0;
            Fields = 320u;
        }

        public override string RecordHeaderString()
        {
            return "Count No. Description";
        }

        public override string RecordString(LogListInterfaces.LogRecord lr)
        {
            // The count is right-aligned in five characters, with zero printed as 0, followed by
            // the error number and its description.
            return string.Format("{0,5:####0} {1}", lr.data[0], lr.data[1]) + " " + GetErrorString(lr.data[1]);
        }
    }
}
