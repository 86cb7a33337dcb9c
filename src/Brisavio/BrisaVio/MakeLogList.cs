/*
 * Turns a log index into the list object that handles that kind of log, and builds each list from
 * the same log data. Make is the only entry point: a switch picks the concrete class, and the
 * index is then stamped on the result. Every index with its own case gets a dedicated class,
 * ELLADOR_LOG_NOT_AN_INDEX gets NotALogList, and any other value falls through to UnknownLogList,
 * so the method returns an object for every input. Callers work only with the LogListInterface it
 * returns.
 */
using LogDefs;
using LogListInterfaces;
using LogListCommon;

namespace MakeLogs
{
    public class MakeLogList
    {
        /// <summary>
        /// Each case passes the same LogData to a different constructor; adding a new log kind
        /// means adding a case here, or it is handled as UnknownLogList.
        /// </summary>
        public static LogListInterface Make(LogData l, LogListIndex x)
        {
            LogListInterface all = null;
            switch (x)
            {
                case LogListIndex.ELLADOR_LOG_NUMBER_PARAMETERS:           all = new ParamList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_WARMUP:               all = new WarmList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_ERROR:                all = new ErrorList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_EHIST:                all = new ErrFreqList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_ACTIVITY:             all = new ActList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE:              all = new kVList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CURRENT:              all = new mAList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_MAINS:                all = new MainsList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_DOSE:                 all = new DoseList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_FILAMENT_CURRENT:     all = new FilamentCurrentList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_ANODE_VOLTAGE:        all = new kVAnodeList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_ANODE_CURRENT:        all = new mAAnodeList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE_DEMAND:       all = new kVDemandList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CURRENT_DEMAND:       all = new mADemandList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_TABLE_EDITS:          all = new TableChangeList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_V:                all = new kVPotList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_I:                all = new mAPotList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_T:                all = new TimePotList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_FILAMENT_VOLTAGE:     all = new FilamentVoltageList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_GRID_VOLTAGE:         all = new GridVoltageList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_FILAMENT_DEMAND:      all = new FilamentDemandList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE_HIGH_BOUND:   all = new kVHighBoundList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE_LOW_BOUND:    all = new kVLowBoundList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CURRENT_HIGH_BOUND:   all = new mAHighBoundList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CURRENT_LOW_BOUND:    all = new mALowBoundList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CHARACTER_BUFFERS:    all = new CharacterBufferList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_EVENT_BUFFERS:        all = new EventBufferList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_CPU_ADC_REF:          all = new CPUADCRefList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_KV_DAC:               all = new kVDACList(l); break;
                case LogListIndex.ELLADOR_LOG_NUMBER_MA_DAC:               all = new mADACList(l); break;
                // NOT_AN_INDEX is mapped explicitly, so it is kept apart from values that simply
                // have no case.
                case LogListIndex.ELLADOR_LOG_NOT_AN_INDEX:                all = new NotALogList(l); break;
                // Any index without a case, including values outside the enum's named members,
                // ends up here instead of throwing.
                default:                                                  all = new UnknownLogList(l); break;
            }
            // Every returned list, the fallback types included, is tagged with the index it was
            // made for, so a caller can still tell which value produced an UnknownLogList.
            if (all != null)
            {
                all.Index = x;
            }

            return all;
        }
    }
}
