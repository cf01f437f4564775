/*
 * Wraps one ProductData record as a row of bindable values, and every property setter follows the
 * same compare, assign, then notify pattern, so writing an unchanged value causes no UI update and
 * no side effect. The constructor fills most text fields with a dash placeholder, sets the fit and
 * quote-change defaults, and creates four relay commands. When a key is supplied, it also fetches
 * four event platforms whose names embed that key. Selection changes, entry into and exit from
 * edit mode, and confirm or cancel are then published on those per-key channels. Without a key,
 * every publish is skipped by the null-conditional calls, so the row still works on its own.
 */
using System;
using System.Windows.Input;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using VolCurveManager.Enums;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Holds no logic beyond the stored record and the publishing side effects of IsSelected,
    /// FitType and the edit commands. Every other member is a thin pass-through to m_objData.
    /// </summary>
    internal class ProductDataViewModel : BindableBase
    {
        /// <summary>
        /// Created once in the constructor and never reassigned; the view reaches them only through
        /// the ICommand properties near the end of the class.
        /// </summary>
        private readonly RelayCommand m_objMonthCommand;
        private readonly RelayCommand m_objIsEditCommand;
        private readonly RelayCommand m_objEditOKCommand;
        private readonly RelayCommand m_objEditCancelCommand;

        /// <summary>
        /// These four stay null when the constructor gets no key, because they are assigned only
        /// inside the HasValue branch. Each use calls Publish through ?. so a keyless row never
        /// throws.
        /// </summary>
        private IEventPlatform m_objIsSelectedEventPlatform;
        private IEventPlatform m_objIsEditEventPlatform;
        private IEventPlatform m_objEditOKEventPlatform;
        private IEventPlatform m_objEditCancelEventPlatform;

        /// <summary>
        /// Raised only by MonthCommand; with no subscriber attached, executing that command does
        /// nothing.
        /// </summary>
        public event Action OnCellClick;

        /// <summary>
        /// Single backing store for every property. Getters and setters read and write it directly,
        /// so the record and the bindings cannot drift apart; the shown code never replaces the
        /// instance.
        /// </summary>
        private ProductData m_objData = new ProductData();

        /// <summary>
        /// iUniKey chooses the event channels; null leaves the row unconnected to any event
        /// platform.
        /// </summary>
        public ProductDataViewModel(int? iUniKey = null)
        {
            // Writing the field rather than the FitType property bypasses its setter. Without
            // that, None would force IsEditable to false and the IsEditable = true below would be
            // the only thing keeping the row editable, and in the opposite order it would be
            // overwritten.
            m_objData.FitType = FitType.None;
            m_objData.QuoteChangedType = ChangedType.Par;
            // The dash is the placeholder the view shows until real data is assigned. ATVChanged
            // is the one text property not given a placeholder here, so it keeps whatever
            // ProductData starts with.
            m_objData.Price = "-";
            m_objData.IV = "-";
            m_objData.PSkw = "-";
            m_objData.CSkw = "-";
            m_objData.Spd = "-";
            m_objData.SpdPercent = "-";
            m_objData.Days = "-";
            m_objData.ATV = "-";
            m_objData.ATVPercentageChanged = "-";
            m_objData.CIV10 = "-";
            m_objData.CIV25 = "-";
            m_objData.PIV10 = "-";
            m_objData.PIV25 = "-";
            m_objData.FIV = "-";
            m_objData.FCIV25 = "-";
            m_objData.FPIV25 = "-";
            m_objData.CTail = "-";
            m_objData.PTail = "-";
            m_objData.Straddle = "-";
            m_objData.HV5 = "-";
            m_objData.HV10 = "-";
            m_objData.HV20 = "-";
            m_objData.HV30 = "-";
            m_objData.HV40 = "-";
            m_objData.HV60 = "-";
            m_objData.HV80 = "-";
            m_objData.HV90 = "-";
            m_objData.HV120 = "-";
            m_objData.HV180 = "-";
            m_objData.HV245 = "-";
            m_objData.TDate = "-";
            m_objData.TDTime = "-";
            m_objData.DTime = "-";
            // The row starts hidden; callers must set IsShow to true for it to be displayed.
            m_objData.IsShow = false;

            // Starts editable but not in edit mode; IsEdit becomes true only through IsEditCommand
            // or a direct assignment.
            m_objData.IsEditable = true;
            m_objData.IsEdit = false;

            m_objData.HV5_EWMA = "-";
            m_objData.HV10_EWMA = "-";
            m_objData.HV20_EWMA = "-";
            m_objData.HV30_EWMA = "-";
            m_objData.HV40_EWMA = "-";
            m_objData.HV60_EWMA = "-";
            m_objData.HV80_EWMA = "-";
            m_objData.HV90_EWMA = "-";
            m_objData.HV120_EWMA = "-";
            m_objData.HV180_EWMA = "-";
            m_objData.HV245_EWMA = "-";
            m_objData.HV5_YZ = "-";
            m_objData.HV10_YZ = "-";
            m_objData.HV20_YZ = "-";
            m_objData.HV30_YZ = "-";
            m_objData.HV40_YZ = "-";
            m_objData.HV60_YZ = "-";
            m_objData.HV80_YZ = "-";
            m_objData.HV90_YZ = "-";
            m_objData.HV120_YZ = "-";
            m_objData.HV180_YZ = "-";
            m_objData.HV245_YZ = "-";

            // Each command just forwards to one private handler below; no can-execute condition is
            // passed here.
            m_objMonthCommand = new RelayCommand(OnMonthNotify);
            m_objIsEditCommand = new RelayCommand(OnIsEditClick);
            m_objEditOKCommand = new RelayCommand(OnEditOKClick);
            m_objEditCancelCommand = new RelayCommand(OnEditCancelClick);

            // Only a keyed row joins the shared channels, so two rows built with the same key
            // fetch platforms under identical names.
            if (iUniKey.HasValue)
            {
                // The channel name is the fixed prefix plus the key, for example key 7 gives
                // "VolCurveManager.IsSelected-7", so listeners must build the same string to
                // receive this row's selection changes.
                m_objIsSelectedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform
                        ($"VolCurveManager.IsSelected-{iUniKey}");

                // Receives the IsEdit value each time one of the three edit commands runs.
                m_objIsEditEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform
                        ($"VolCurveManager.IsEdit-{iUniKey}");

                // Receives the Price text when an edit is confirmed.
                m_objEditOKEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform
                       ($"VolCurveManager.EditOK-{iUniKey}");

                // Receives the Price text when an edit is cancelled.
                m_objEditCancelEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform
                        ($"VolCurveManager.EditCancel-{iUniKey}");
            }
        }

        /// <summary>
        /// Changing the fit type away from User also locks editing. For example, going from User to
        /// None sets IsEditable false first, then raises FitType's notification. Going back to User
        /// does not make the row editable again.
        /// </summary>
        public FitType FitType
        {
            get => m_objData.FitType;
            set
            {
                if (m_objData.FitType == value)
                {
                    return;
                }

                m_objData.FitType = value;
               
                // Reads the property after assignment, so it tests the new value. Any value other
                // than User clears IsEditable, and since IsEditable's setter notifies on its own,
                // its change event fires before FitType's.
                if (FitType != FitType.User) IsEditable = false;

                RaisePropertyChanged(nameof(FitType));
            }
        }

        /// <summary>
        /// Price is also the value the edit confirm and cancel commands publish, so whatever is
        /// bound here at that moment is what listeners receive.
        /// </summary>
        public string Price
        {
            get => m_objData.Price;
            set
            {
                // String == compares by value, so assigning an equal string from another source
                // still returns early without notifying.
                if (m_objData.Price == value)
                {
                    return;
                }

                m_objData.Price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        public string IV
        {
            get => m_objData.IV;
            set
            {
                if (m_objData.IV == value)
                {
                    return;
                }

                m_objData.IV = value;
                RaisePropertyChanged(nameof(IV));
            }
        }

        public string PSkw
        {
            get => m_objData.PSkw;
            set
            {
                if (m_objData.PSkw == value)
                {
                    return;
                }

                m_objData.PSkw = value;
                RaisePropertyChanged(nameof(PSkw));
            }
        }

        public string CSkw
        {
            get => m_objData.CSkw;
            set
            {
                if (m_objData.CSkw == value)
                {
                    return;
                }

                m_objData.CSkw = value;
                RaisePropertyChanged(nameof(CSkw));
            }
        }

        public string Spd
        {
            get => m_objData.Spd;
            set
            {
                if (m_objData.Spd == value)
                {
                    return;
                }

                m_objData.Spd = value;
                RaisePropertyChanged(nameof(Spd));
            }
        }

        public string SpdPercent
        {
            get => m_objData.SpdPercent;
            set
            {
                if (m_objData.SpdPercent == value)
                {
                    return;
                }

                m_objData.SpdPercent = value;
                RaisePropertyChanged(nameof(SpdPercent));
            }
        }

        public string Days
        {
            get => m_objData.Days;
            set
            {
                if (m_objData.Days == value)
                {
                    return;
                }

                m_objData.Days = value;
                RaisePropertyChanged(nameof(Days));
            }
        }

        public string ATV
        {
            get => m_objData.ATV;
            set
            {
                if (m_objData.ATV == value)
                {
                    return;
                }

                m_objData.ATV = value;
                RaisePropertyChanged(nameof(ATV));
            }
        }

        /// <summary>
        /// Unlike its neighbours, this value has no constructor default, so it may be null until
        /// first set; a null to null assignment returns early.
        /// </summary>
        public string ATVChanged
        {
            get => m_objData.ATVChanged;
            set
            {
                if (m_objData.ATVChanged == value)
                {
                    return;
                }

                m_objData.ATVChanged = value;
                RaisePropertyChanged(nameof(ATVChanged));
            }
        }

        /// <summary>
        /// Same pass-through pattern as the other text values; starts as a dash.
        /// </summary>
        public string ATVPercentageChanged
        {
            get => m_objData.ATVPercentageChanged;
            set
            {
                if (m_objData.ATVPercentageChanged == value)
                {
                    return;
                }

                m_objData.ATVPercentageChanged = value;
                RaisePropertyChanged(nameof(ATVPercentageChanged));
            }
        }

        /// <summary>
        /// The call and put values at 10 and 25 follow the same compare, assign, notify pattern and
        /// start as dashes.
        /// </summary>
        public string CIV10
        {
            get => m_objData.CIV10;
            set
            {
                if (m_objData.CIV10 == value)
                {
                    return;
                }

                m_objData.CIV10 = value;
                RaisePropertyChanged(nameof(CIV10));
            }
        }

        public string PIV10
        {
            get => m_objData.PIV10;
            set
            {
                if (m_objData.PIV10 == value)
                {
                    return;
                }

                m_objData.PIV10 = value;
                RaisePropertyChanged(nameof(PIV10));
            }
        }

        public string CIV25
        {
            get => m_objData.CIV25;
            set
            {
                if (m_objData.CIV25 == value)
                {
                    return;
                }

                m_objData.CIV25 = value;
                RaisePropertyChanged(nameof(CIV25));
            }
        }

        public string PIV25
        {
            get => m_objData.PIV25;
            set
            {
                if (m_objData.PIV25 == value)
                {
                    return;
                }

                m_objData.PIV25 = value;
                RaisePropertyChanged(nameof(PIV25));
            }
        }

        /// <summary>
        /// FIV, FCIV25 and FPIV25 are stored and displayed as text only; nothing in this class
        /// parses or validates them.
        /// </summary>
        public string FIV
        {
            get => m_objData.FIV;
            set
            {
                if (m_objData.FIV == value)
                {
                    return;
                }

                m_objData.FIV = value;
                RaisePropertyChanged(nameof(FIV));
            }
        }

        public string FCIV25
        {
            get => m_objData.FCIV25;
            set
            {
                if (m_objData.FCIV25 == value)
                {
                    return;
                }

                m_objData.FCIV25 = value;
                RaisePropertyChanged(nameof(FCIV25));
            }
        }

        public string FPIV25
        {
            get => m_objData.FPIV25;
            set
            {
                if (m_objData.FPIV25 == value)
                {
                    return;
                }

                m_objData.FPIV25 = value;
                RaisePropertyChanged(nameof(FPIV25));
            }
        }

        /// <summary>
        /// Tail and straddle values are plain text pass-throughs; any formatting happens before
        /// assignment.
        /// </summary>
        public string CTail
        {
            get => m_objData.CTail;
            set
            {
                if (m_objData.CTail == value)
                {
                    return;
                }

                m_objData.CTail = value;
                RaisePropertyChanged(nameof(CTail));
            }
        }

        public string PTail
        {
            get => m_objData.PTail;
            set
            {
                if (m_objData.PTail == value)
                {
                    return;
                }

                m_objData.PTail = value;
                RaisePropertyChanged(nameof(PTail));
            }
        }

        public string Straddle
        {
            get => m_objData.Straddle;
            set
            {
                if (m_objData.Straddle == value)
                {
                    return;
                }

                m_objData.Straddle = value;
                RaisePropertyChanged(nameof(Straddle));
            }
        }

        /// <summary>
        /// First of the plain HV series; HV5 through HV245 are independent text values with no
        /// relation enforced between them here.
        /// </summary>
        public string HV5
        {
            get => m_objData.HV5;
            set
            {
                if (m_objData.HV5 == value)
                {
                    return;
                }

                m_objData.HV5 = value;
                RaisePropertyChanged(nameof(HV5));
            }
        }

        public string HV10
        {
            get => m_objData.HV10;
            set
            {
                if (m_objData.HV10 == value)
                {
                    return;
                }

                m_objData.HV10 = value;
                RaisePropertyChanged(nameof(HV10));
            }
        }

        public string HV20
        {
            get => m_objData.HV20;
            set
            {
                if (m_objData.HV20 == value)
                {
                    return;
                }

                m_objData.HV20 = value;
                RaisePropertyChanged(nameof(HV20));
            }
        }

        public string HV30
        {
            get => m_objData.HV30;
            set
            {
                if (m_objData.HV30 == value)
                {
                    return;
                }

                m_objData.HV30 = value;
                RaisePropertyChanged(nameof(HV30));
            }
        }

        public string HV40
        {
            get => m_objData.HV40;
            set
            {
                if (m_objData.HV40 == value)
                {
                    return;
                }

                m_objData.HV40 = value;
                RaisePropertyChanged(nameof(HV40));
            }
        }

        public string HV60
        {
            get => m_objData.HV60;
            set
            {
                if (m_objData.HV60 == value)
                {
                    return;
                }

                m_objData.HV60 = value;
                RaisePropertyChanged(nameof(HV60));
            }
        }

        public string HV80
        {
            get => m_objData.HV80;
            set
            {
                if (m_objData.HV80 == value)
                {
                    return;
                }

                m_objData.HV80 = value;
                RaisePropertyChanged(nameof(HV80));
            }
        }

        public string HV90
        {
            get => m_objData.HV90;
            set
            {
                if (m_objData.HV90 == value)
                {
                    return;
                }

                m_objData.HV90 = value;
                RaisePropertyChanged(nameof(HV90));
            }
        }

        public string HV120
        {
            get => m_objData.HV120;
            set
            {
                if (m_objData.HV120 == value)
                {
                    return;
                }

                m_objData.HV120 = value;
                RaisePropertyChanged(nameof(HV120));
            }
        }

        public string HV180
        {
            get => m_objData.HV180;
            set
            {
                if (m_objData.HV180 == value)
                {
                    return;
                }

                m_objData.HV180 = value;
                RaisePropertyChanged(nameof(HV180));
            }
        }

        public string HV245
        {
            get => m_objData.HV245;
            set
            {
                if (m_objData.HV245 == value)
                {
                    return;
                }

                m_objData.HV245 = value;
                RaisePropertyChanged(nameof(HV245));
            }
        }

        /// <summary>
        /// The three time-related values are kept as display strings, so any date parsing or
        /// comparison is up to the caller.
        /// </summary>
        public string TDate
        {
            get => m_objData.TDate;
            set
            {
                if (m_objData.TDate == value)
                {
                    return;
                }

                m_objData.TDate = value;
                RaisePropertyChanged(nameof(TDate));
            }
        }

        public string TDTime
        {
            get => m_objData.TDTime;
            set
            {
                if (m_objData.TDTime == value)
                {
                    return;
                }

                m_objData.TDTime = value;
                RaisePropertyChanged(nameof(TDTime));
            }
        }

        public string DTime
        {
            get => m_objData.DTime;
            set
            {
                if (m_objData.DTime == value)
                {
                    return;
                }

                m_objData.DTime = value;
                RaisePropertyChanged(nameof(DTime));
            }
        }

        /// <summary>
        /// Pure display flag with no side effect beyond notification; it starts false.
        /// </summary>
        public bool IsShow
        {
            get => m_objData.IsShow;
            set
            {
                if (m_objData.IsShow == value)
                {
                    return;
                }

                m_objData.IsShow = value;
                RaisePropertyChanged(nameof(IsShow));
            }
        }

        /// <summary>
        /// The only data property whose change is broadcast beyond the binding. It is not
        /// initialised in the constructor, so it starts at ProductData's default.
        /// </summary>
        public bool IsSelected
        {
            get => m_objData.IsSelected;
            set
            {
                if (m_objData.IsSelected == value)
                {
                    return;
                }

                // Stored before publishing, so UpdateIsSelectedStatus reads and sends the new
                // value. Listeners on the channel then see it before the binding's change
                // notification is raised.
                m_objData.IsSelected = value;
                UpdateIsSelectedStatus();
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Besides direct assignment, the FitType setter clears this whenever the fit type becomes
        /// anything but User.
        /// </summary>
        public bool IsEditable
        {
            get => m_objData.IsEditable;
            set
            {
                if (m_objData.IsEditable == value)
                {
                    return;
                }

                m_objData.IsEditable = value;
                RaisePropertyChanged(nameof(IsEditable));
            }
        }

        /// <summary>
        /// Setting this directly only notifies the binding; the edit-mode channel is told only when
        /// one of the three edit commands runs.
        /// </summary>
        public bool IsEdit
        {
            get => m_objData.IsEdit;
            set
            {
                if (m_objData.IsEdit == value)
                {
                    return;
                }

                m_objData.IsEdit = value;
                RaisePropertyChanged(nameof(IsEdit));
            }
        }

        /// <summary>
        /// Constant true with no setter and no notification, so bindings read it once.
        /// </summary>
        public bool IsChild => true;

        /// <summary>
        /// First of the EWMA series, mirroring the plain HV windows from 5 to 245; all start as
        /// dashes and carry no cross-checks.
        /// </summary>
        public string HV5_EWMA
        {
            get => m_objData.HV5_EWMA;
            set
            {
                if (m_objData.HV5_EWMA == value)
                {
                    return;
                }

                m_objData.HV5_EWMA = value;
                RaisePropertyChanged(nameof(HV5_EWMA));
            }
        }

        public string HV10_EWMA
        {
            get => m_objData.HV10_EWMA;
            set
            {
                if (m_objData.HV10_EWMA == value)
                {
                    return;
                }

                m_objData.HV10_EWMA = value;
                RaisePropertyChanged(nameof(HV10_EWMA));
            }
        }

        public string HV20_EWMA
        {
            get => m_objData.HV20_EWMA;
            set
            {
                if (m_objData.HV20_EWMA == value)
                {
                    return;
                }

                m_objData.HV20_EWMA = value;
                RaisePropertyChanged(nameof(HV20_EWMA));
            }
        }

        public string HV30_EWMA
        {
            get => m_objData.HV30_EWMA;
            set
            {
                if (m_objData.HV30_EWMA == value)
                {
                    return;
                }

                m_objData.HV30_EWMA = value;
                RaisePropertyChanged(nameof(HV30_EWMA));
            }
        }

        public string HV40_EWMA
        {
            get => m_objData.HV40_EWMA;
            set
            {
                if (m_objData.HV40_EWMA == value)
                {
                    return;
                }

                m_objData.HV40_EWMA = value;
                RaisePropertyChanged(nameof(HV40_EWMA));
            }
        }

        public string HV60_EWMA
        {
            get => m_objData.HV60_EWMA;
            set
            {
                if (m_objData.HV60_EWMA == value)
                {
                    return;
                }

                m_objData.HV60_EWMA = value;
                RaisePropertyChanged(nameof(HV60_EWMA));
            }
        }

        public string HV80_EWMA
        {
            get => m_objData.HV80_EWMA;
            set
            {
                if (m_objData.HV80_EWMA == value)
                {
                    return;
                }

                m_objData.HV80_EWMA = value;
                RaisePropertyChanged(nameof(HV80_EWMA));
            }
        }

        public string HV90_EWMA
        {
            get => m_objData.HV90_EWMA;
            set
            {
                if (m_objData.HV90_EWMA == value)
                {
                    return;
                }

                m_objData.HV90_EWMA = value;
                RaisePropertyChanged(nameof(HV90_EWMA));
            }
        }

        public string HV120_EWMA
        {
            get => m_objData.HV120_EWMA;
            set
            {
                if (m_objData.HV120_EWMA == value)
                {
                    return;
                }

                m_objData.HV120_EWMA = value;
                RaisePropertyChanged(nameof(HV120_EWMA));
            }
        }

        public string HV180_EWMA
        {
            get => m_objData.HV180_EWMA;
            set
            {
                if (m_objData.HV180_EWMA == value)
                {
                    return;
                }

                m_objData.HV180_EWMA = value;
                RaisePropertyChanged(nameof(HV180_EWMA));
            }
        }

        public string HV245_EWMA
        {
            get => m_objData.HV245_EWMA;
            set
            {
                if (m_objData.HV245_EWMA == value)
                {
                    return;
                }

                m_objData.HV245_EWMA = value;
                RaisePropertyChanged(nameof(HV245_EWMA));
            }
        }

        /// <summary>
        /// First of the YZ series, again mirroring the same windows; each is an independent text
        /// value.
        /// </summary>
        public string HV5_YZ
        {
            get => m_objData.HV5_YZ;
            set
            {
                if (m_objData.HV5_YZ == value)
                {
                    return;
                }

                m_objData.HV5_YZ = value;
                RaisePropertyChanged(nameof(HV5_YZ));
            }
        }

        public string HV10_YZ
        {
            get => m_objData.HV10_YZ;
            set
            {
                if (m_objData.HV10_YZ == value)
                {
                    return;
                }

                m_objData.HV10_YZ = value;
                RaisePropertyChanged(nameof(HV10_YZ));
            }
        }

        public string HV20_YZ
        {
            get => m_objData.HV20_YZ;
            set
            {
                if (m_objData.HV20_YZ == value)
                {
                    return;
                }

                m_objData.HV20_YZ = value;
                RaisePropertyChanged(nameof(HV20_YZ));
            }
        }

        public string HV30_YZ
        {
            get => m_objData.HV30_YZ;
            set
            {
                if (m_objData.HV30_YZ == value)
                {
                    return;
                }

                m_objData.HV30_YZ = value;
                RaisePropertyChanged(nameof(HV30_YZ));
            }
        }

        public string HV40_YZ
        {
            get => m_objData.HV40_YZ;
            set
            {
                if (m_objData.HV40_YZ == value)
                {
                    return;
                }

                m_objData.HV40_YZ = value;
                RaisePropertyChanged(nameof(HV40_YZ));
            }
        }

        public string HV60_YZ
        {
            get => m_objData.HV60_YZ;
            set
            {
                if (m_objData.HV60_YZ == value)
                {
                    return;
                }

                m_objData.HV60_YZ = value;
                RaisePropertyChanged(nameof(HV60_YZ));
            }
        }

        public string HV80_YZ
        {
            get => m_objData.HV80_YZ;
            set
            {
                if (m_objData.HV80_YZ == value)
                {
                    return;
                }

                m_objData.HV80_YZ = value;
                RaisePropertyChanged(nameof(HV80_YZ));
            }
        }

        public string HV90_YZ
        {
            get => m_objData.HV90_YZ;
            set
            {
                if (m_objData.HV90_YZ == value)
                {
                    return;
                }

                m_objData.HV90_YZ = value;
                RaisePropertyChanged(nameof(HV90_YZ));
            }
        }

        public string HV120_YZ
        {
            get => m_objData.HV120_YZ;
            set
            {
                if (m_objData.HV120_YZ == value)
                {
                    return;
                }

                m_objData.HV120_YZ = value;
                RaisePropertyChanged(nameof(HV120_YZ));
            }
        }

        public string HV180_YZ
        {
            get => m_objData.HV180_YZ;
            set
            {
                if (m_objData.HV180_YZ == value)
                {
                    return;
                }

                m_objData.HV180_YZ = value;
                RaisePropertyChanged(nameof(HV180_YZ));
            }
        }

        public string HV245_YZ
        {
            get => m_objData.HV245_YZ;
            set
            {
                if (m_objData.HV245_YZ == value)
                {
                    return;
                }

                m_objData.HV245_YZ = value;
                RaisePropertyChanged(nameof(HV245_YZ));
            }
        }

        /// <summary>
        /// Starts as Par from the constructor; changes only notify the binding and are not
        /// published.
        /// </summary>
        public ChangedType QuoteChangedType
        {
            get => m_objData.QuoteChangedType;
            set
            {
                if (m_objData.QuoteChangedType == value)
                {
                    return;
                }

                m_objData.QuoteChangedType = value;
                RaisePropertyChanged(nameof(QuoteChangedType));
            }
        }

        /// <summary>
        /// Exposes the readonly fields so the view can bind commands without being able to replace
        /// them.
        /// </summary>
        public ICommand MonthCommand => m_objMonthCommand;

        public ICommand IsEditCommand => m_objIsEditCommand;

        public ICommand EditOKCommand => m_objEditOKCommand;

        public ICommand EditCancelCommand => m_objEditCancelCommand;

        /// <summary>
        /// Carries no arguments, so subscribers must read whatever state they need from the view
        /// model themselves.
        /// </summary>
        private void OnMonthNotify() => OnCellClick?.Invoke();

        /// <summary>
        /// Publishes even when the row is already in edit mode: the IsEdit setter returns early on
        /// an equal value, but the publish below still runs, so repeated clicks resend true.
        /// </summary>
        private void OnIsEditClick()
        {
            IsEdit = true;
            // Sends the value just stored, which is always true here.
            m_objIsEditEventPlatform?.Publish(IsEdit);
        }

        /// <summary>
        /// Leaves edit mode, then publishes false on the edit channel before sending Price on the
        /// confirm channel, so listeners learn that editing ended before they receive the confirmed
        /// text.
        /// </summary>
        private void OnEditOKClick()
        {
            IsEdit = false;
            m_objIsEditEventPlatform?.Publish(IsEdit);
            // Publishes the current Price text as it stands, whether or not it changed during
            // editing.
            m_objEditOKEventPlatform?.Publish(Price);
        }

        /// <summary>
        /// Mirrors confirm with the cancel channel. The view model does not restore any earlier
        /// Price, so the published text is whatever Price holds now; reverting, if needed, is up to
        /// the listener.
        /// </summary>
        private void OnEditCancelClick()
        {
            IsEdit = false;
            m_objIsEditEventPlatform?.Publish(IsEdit);
            m_objEditCancelEventPlatform?.Publish(Price);
        }

        /// <summary>
        /// Called only from the IsSelected setter after the new value is stored, so a repeated
        /// equal assignment never republishes; a keyless row publishes nothing.
        /// </summary>
        private void UpdateIsSelectedStatus()
        {
            m_objIsSelectedEventPlatform?.Publish(IsSelected);
        }
    }
}
