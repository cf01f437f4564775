/*
 * Presents one header row whose figures are strings on a ProductHeader (m_objHeaderModel), exposed
 * through bindable properties that raise PropertyChanged only when the value really changes, with
 * "-" meaning no value. A second ProductHeader, the store, holds a saved snapshot. Save, Lock,
 * SetStoreData and the snap commands move values between the store, this header and the child
 * ProductDataViewModel rows kept per FitType, mainly the User and Settlement children, through
 * GlobalFunction.CopyProductData. Commands bound from the view run private handlers that update
 * local state and then raise events carrying Expiry. Save, Delete and Edit availability follows
 * whether the store still holds only placeholders, and IsExpand and IsSelected are pushed down to
 * every child. Children must be registered with AddChild first; until then the handlers that need
 * a child skip their work.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Keeps no backing field per property: each public property reads and writes m_objHeaderModel
    /// directly, so that model is exactly what the view shows.
    /// </summary>
    class ProductHeaderViewModel : Prism.Mvvm.BindableBase
    {
        #region private Event
        /// <summary>
        /// Each command is created once in the constructor and wraps one private handler; the
        /// ICommand properties below return these same instances, and readonly keeps them from
        /// being replaced after binding.
        /// </summary>
        private readonly RelayCommand m_objIsExpandCommand;
        private readonly RelayCommand m_objLockCommand;
        private readonly RelayCommand m_objSaveCommand;
        private readonly RelayCommand m_objDeleteCommand;
        private readonly RelayCommand m_objSnapToAutofitCommand;
        private readonly RelayCommand m_objSnapToSettleCommand;
        private readonly RelayCommand m_objSnapToHistoricalCommand;
        private readonly RelayCommand m_objMonthCommand;
        private readonly RelayCommand m_objIsShowMonthChangedCommand;
        private readonly RelayCommand m_objSettingCommand;

        #endregion

        #region private member

        /// <summary>
        /// Current display values for the header row. Every bindable property below delegates to
        /// this instance.
        /// </summary>
        private ProductHeader m_objHeaderModel = new ProductHeader();
        /// <summary>
        /// Saved snapshot, kept apart from what is displayed. OnSaveClick and SetStoreData write
        /// it, OnLockClick hands it to CopyProductData with the User child, and IsStoreEmpty
        /// inspects nine of its fields to decide whether Save, Delete and Edit are enabled.
        /// </summary>
        private ProductHeader m_objStoreModel = new ProductHeader();

        #endregion

        #region public Event
        /// <summary>
        /// Each string event is raised with this header's Expiry, so one subscriber can tell many
        /// headers apart. All are raised with ?.Invoke, so with no subscriber the handler still
        /// updates local state and simply notifies nobody.
        /// </summary>
        public event System.Action<string> OnMonthClick;
        public event System.Action<string> OnRequestHistorical;
        public event System.Action<string> OnSnappedAutofit;
        public event System.Action<string> OnSnappedSettle;
        public event System.Action<string> OnDeleted;
        public event System.Action<string> OnSaved;
        public event System.Action<string> OnSetting;
        /// <summary>
        /// Takes no argument, unlike the others; it is raised by IsShowMonthChangedCommand without
        /// reading or changing IsShowMonth here.
        /// </summary>
        public event System.Action OnShowMonthClick;
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Field initializers, including the empty child map, run before this body, so setters
        /// called here can already walk m_mapChild. No children are registered yet, so nothing
        /// below reaches a child row.
        /// </summary>
        public ProductHeaderViewModel()
        {

            // Goes through the setter, which returns early when the model already holds false; if
            // it does run, UpdateShowMonthStatus re-enables the month toggle and finds no children
            // to update.
            IsSelected = false;
            // SolidColorBrush is a WPF DispatcherObject, so it is created on the UI thread through
            // the application dispatcher; Invoke blocks until that is done, and it needs
            // Application.Current to exist when this view model is built.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ExpiryColor             = new SolidColorBrush(Colors.White);
            });
            // Assigned on the model directly rather than through the properties, so no
            // PropertyChanged is raised during construction.
            m_objHeaderModel.Expiry = "-";
            m_objHeaderModel.IV                     = "-";
            // IVChanged, ATVChanged and IVPercentageChanged start as an empty string rather than
            // "-", so these change cells show nothing until a value arrives.
            m_objHeaderModel.IVChanged              = "";
            m_objHeaderModel.Price                  = "-";

            m_objHeaderModel.Spd                    = "-";
            m_objHeaderModel.SpdPercent             = "-";
            m_objHeaderModel.QuotePercentageChanged = "-";

            m_objHeaderModel.ATV                    = "-";
            m_objHeaderModel.ATVChanged             = "";
            m_objHeaderModel.ATVPercentageChanged   = "-";

            m_objHeaderModel.Days                   = "-";

            m_objHeaderModel.CIV10                  = "-";
            m_objHeaderModel.CIV25                  = "-";
            m_objHeaderModel.PIV10                  = "-";
            m_objHeaderModel.PIV25                  = "-";

            m_objHeaderModel.PSkw                   = "-";
            m_objHeaderModel.PSkwChanged            = "-";
            m_objHeaderModel.PSkwPercentageChanged  = "-";

            m_objHeaderModel.CSkw                   = "-";
            m_objHeaderModel.CSkwChanged            = "-";
            m_objHeaderModel.CSkwPercentageChanged  = "-";

            m_objHeaderModel.FIV                    = "-";
            m_objHeaderModel.FIVChanged             = "-";
            m_objHeaderModel.FIVPercentageChanged   = "-";

            m_objHeaderModel.FCIV25                 = "-";
            m_objHeaderModel.FPIV25                 = "-";

            m_objHeaderModel.CTail                  = "-";
            m_objHeaderModel.PTail                  = "-";

            m_objHeaderModel.Straddle               = "-";
            m_objHeaderModel.StraddleChanged        = "-";
            m_objHeaderModel.StraddlePercentageChanged = "-";
            m_objHeaderModel.IVPercentageChanged    = "";
            //- HV
            m_objHeaderModel.HV5                    = @"-";
            m_objHeaderModel.HV10                   = @"-";
            m_objHeaderModel.HV20                   = @"-";
            m_objHeaderModel.HV30                   = @"-";
            m_objHeaderModel.HV40                   = @"-";
            m_objHeaderModel.HV60                   = @"-";
            m_objHeaderModel.HV80                   = @"-";
            m_objHeaderModel.HV90                   = @"-";
            m_objHeaderModel.HV120                  = @"-";
            m_objHeaderModel.HV180                  = @"-";
            m_objHeaderModel.HV245                  = @"-";

            m_objHeaderModel.TDate                  = "-";
            m_objHeaderModel.TDTime                 = "-";
            m_objHeaderModel.DTime                  = "-";
            // Starting flags: collapsed, locked, not hot, month column hidden with its toggle
            // enabled. Because IsLock starts true, the first OnLockClick unlocks.
            m_objHeaderModel.FitType                = FitType.None;
            m_objHeaderModel.IsExpand               = false;
            m_objHeaderModel.IsLock                 = true;
            m_objHeaderModel.IsHot                  = false;
            m_objHeaderModel.IsShowMonth            = false;
            m_objHeaderModel.IsShowMonthEnable      = true;

            //- EWMA HV
            m_objHeaderModel.HV5_EWMA               = @"-";
            m_objHeaderModel.HV10_EWMA              = @"-";
            m_objHeaderModel.HV20_EWMA              = @"-";
            m_objHeaderModel.HV30_EWMA              = @"-";
            m_objHeaderModel.HV40_EWMA              = @"-";
            m_objHeaderModel.HV60_EWMA              = @"-";
            m_objHeaderModel.HV80_EWMA              = @"-";
            m_objHeaderModel.HV90_EWMA              = @"-";
            m_objHeaderModel.HV120_EWMA             = @"-";
            m_objHeaderModel.HV180_EWMA             = @"-";
            m_objHeaderModel.HV245_EWMA             = @"-";
            //- YZ HV
            m_objHeaderModel.HV5_YZ                 = @"-";
            m_objHeaderModel.HV10_YZ                = @"-";
            m_objHeaderModel.HV20_YZ                = @"-";
            m_objHeaderModel.HV30_YZ                = @"-";
            m_objHeaderModel.HV40_YZ                = @"-";
            m_objHeaderModel.HV60_YZ                = @"-";
            m_objHeaderModel.HV80_YZ                = @"-";
            m_objHeaderModel.HV90_YZ                = @"-";
            m_objHeaderModel.HV120_YZ               = @"-";
            m_objHeaderModel.HV180_YZ               = @"-";
            m_objHeaderModel.HV245_YZ               = @"-";

            // The store gets the same placeholders. IsStoreEmpty compares nine of these fields
            // with "-", so a freshly built store counts as empty and a first unlock leaves Save,
            // Delete and Edit disabled.
            m_objStoreModel.Price                   = @"-";
            m_objStoreModel.IV                      = @"-";
            m_objStoreModel.PSkw                    = @"-";
            m_objStoreModel.PSkwChanged             = "-";
            m_objStoreModel.PSkwPercentageChanged   = "-";
            m_objStoreModel.CSkw                    = @"-";
            m_objStoreModel.CSkwChanged             = "-";
            m_objStoreModel.CSkwPercentageChanged   = "-";
            m_objStoreModel.Spd                     = @"-";
            m_objStoreModel.SpdPercent              = "-";
            m_objStoreModel.Days                    = @"-";
            m_objStoreModel.QuoteChanged            = @"-";
            m_objStoreModel.QuotePercentageChanged  = "-";
            m_objStoreModel.ATV                     = @"-";
            // Unlike the header's empty ATVChanged, the store's starts as "-". IsStoreEmpty
            // requires ATVChanged to equal "-", so an empty string here would make a new store
            // look non-empty.
            m_objStoreModel.ATVChanged              = "-";
            m_objStoreModel.ATVPercentageChanged    = "-";
            m_objStoreModel.CIV10                   = @"-";
            m_objStoreModel.CIV25                   = @"-";
            m_objStoreModel.PIV10                   = @"-";
            m_objStoreModel.PIV25                   = @"-";
            m_objStoreModel.FIV                     = @"-";
            m_objStoreModel.FIVChanged              = "-";
            m_objStoreModel.FIVPercentageChanged    = "-";
            m_objStoreModel.FCIV25                  = @"-";
            m_objStoreModel.FPIV25                  = @"-";
            m_objStoreModel.CTail                   = @"-";
            m_objStoreModel.PTail                   = @"-";
            m_objStoreModel.Straddle                = @"-";
            m_objStoreModel.StraddleChanged         = "-";
            m_objStoreModel.StraddlePercentageChanged = "-";
            //- HV
            m_objStoreModel.HV5                     = @"-";
            m_objStoreModel.HV10                    = @"-";
            m_objStoreModel.HV20                    = @"-";
            m_objStoreModel.HV30                    = @"-";
            m_objStoreModel.HV40                    = @"-";
            m_objStoreModel.HV60                    = @"-";
            m_objStoreModel.HV80                    = @"-";
            m_objStoreModel.HV90                    = @"-";
            m_objStoreModel.HV120                   = @"-";
            m_objStoreModel.HV180                   = @"-";
            m_objStoreModel.HV245                   = @"-";

            m_objStoreModel.TDate                   = "-";
            m_objStoreModel.TDTime                  = "-";
            m_objStoreModel.DTime                   = "-";
            // Only IsShowMonth is set among the store's flags; its other flags and FitType keep
            // their ProductHeader defaults.
            m_objStoreModel.IsShowMonth             = false;

            //- EWMA HV
            m_objStoreModel.HV5_EWMA                = @"-";
            m_objStoreModel.HV10_EWMA               = @"-";
            m_objStoreModel.HV20_EWMA               = @"-";
            m_objStoreModel.HV30_EWMA               = @"-";
            m_objStoreModel.HV40_EWMA               = @"-";
            m_objStoreModel.HV60_EWMA               = @"-";
            m_objStoreModel.HV80_EWMA               = @"-";
            m_objStoreModel.HV90_EWMA               = @"-";
            m_objStoreModel.HV120_EWMA              = @"-";
            m_objStoreModel.HV180_EWMA              = @"-";
            m_objStoreModel.HV245_EWMA              = @"-";
            //- YZ HV
            m_objStoreModel.HV5_YZ                  = @"-";
            m_objStoreModel.HV10_YZ                 = @"-";
            m_objStoreModel.HV20_YZ                 = @"-";
            m_objStoreModel.HV30_YZ                 = @"-";
            m_objStoreModel.HV40_YZ                 = @"-";
            m_objStoreModel.HV60_YZ                 = @"-";
            m_objStoreModel.HV80_YZ                 = @"-";
            m_objStoreModel.HV90_YZ                 = @"-";
            m_objStoreModel.HV120_YZ                = @"-";
            m_objStoreModel.HV180_YZ                = @"-";
            m_objStoreModel.HV245_YZ                = @"-";

            // Resets only the User child. At this point the map has no entries, so GetChild
            // returns null and the call changes nothing.
            ResetUserValue();

            // Until these assignments run, the command properties return null.
            m_objIsExpandCommand                    = new RelayCommand(OnIsExpandClick);
            m_objLockCommand                        = new RelayCommand(OnLockClick);
            m_objSaveCommand                        = new RelayCommand(OnSaveClick);
            m_objDeleteCommand                      = new RelayCommand(OnDeleteClick);
            m_objSnapToAutofitCommand               = new RelayCommand(OnSnapToAutofit);
            m_objSnapToSettleCommand                = new RelayCommand(OnSnapToSettle);
            m_objSnapToHistoricalCommand            = new RelayCommand(OnSnapToHistorical);
            m_objMonthCommand                       = new RelayCommand(OnMonthNotify);
            m_objIsShowMonthChangedCommand          = new RelayCommand(OnIsShowMonthChanged);
            m_objSettingCommand                     = new RelayCommand(OnSettingClick);
        }

        #endregion
        #region public Member
        /// <summary>
        /// Setting any of the three enable flags also re-applies IsExpand to every child through
        /// UpdateChildDisplay before PropertyChanged is raised. EnableControl sets all three
        /// together.
        /// </summary>
        public bool SaveIsEnabled
        {
            get { return m_objHeaderModel.SaveIsEnabled; }
            set
            {
                // The early return means UpdateChildDisplay and the notification run only on a
                // real change.
                if (m_objHeaderModel.SaveIsEnabled == value)
                    return;
                m_objHeaderModel.SaveIsEnabled = value;

                UpdateChildDisplay();

                RaisePropertyChanged(@"SaveIsEnabled");
            }
        }

        /// <summary>
        /// Same pattern as SaveIsEnabled: a change re-syncs child visibility, then notifies.
        /// </summary>
        public bool DeleteIsEnabled
        {
            get { return m_objHeaderModel.DeleteIsEnabled; }
            set
            {
                if (m_objHeaderModel.DeleteIsEnabled == value)
                    return;
                m_objHeaderModel.DeleteIsEnabled = value;

                UpdateChildDisplay();

                RaisePropertyChanged(@"DeleteIsEnabled");
            }
        }

        /// <summary>
        /// Set only through EnableControl in this class, always to the same value as SaveIsEnabled
        /// and DeleteIsEnabled.
        /// </summary>
        public bool EditIsEnabled
        {
            get { return m_objHeaderModel.EditIsEnabled; }
            set
            {
                if (m_objHeaderModel.EditIsEnabled == value)
                    return;
                m_objHeaderModel.EditIsEnabled = value;

                UpdateChildDisplay();

                RaisePropertyChanged(@"EditIsEnabled");
            }
        }

        /// <summary>
        /// Toggled by IsExpandCommand. A change copies the new value into IsShow on every
        /// registered child; a child added later keeps its own IsShow until the next change.
        /// </summary>
        public bool IsExpand
        {
            get { return m_objHeaderModel.IsExpand; }
            set
            {
                if (m_objHeaderModel.IsExpand == value)
                {
                    return;
                }
                m_objHeaderModel.IsExpand = value;

                UpdateChildDisplay();
                RaisePropertyChanged(@"IsExpand");
            }
        }

        /// <summary>
        /// Plain flag: the copy and enable logic tied to locking lives in OnLockClick, so assigning
        /// IsLock directly does none of it.
        /// </summary>
        public bool IsLock
        {
            get { return m_objHeaderModel.IsLock; }
            set
            {
                if (m_objHeaderModel.IsLock == value)
                    return;

                m_objHeaderModel.IsLock = value;
                RaisePropertyChanged(@"IsLock");
            }
        }

        /// <summary>
        /// A change also runs UpdateShowMonthStatus, which may force IsShowMonth on and passes the
        /// same selection to every child.
        /// </summary>
        public bool IsSelected
        {
            get { return m_objHeaderModel.IsSelected; }
            set
            {
                if (m_objHeaderModel.IsSelected == value)
                    return;

                m_objHeaderModel.IsSelected = value;

                // Runs after the model is updated, so UpdateShowMonthStatus reads the new
                // IsSelected.
                UpdateShowMonthStatus();

                RaisePropertyChanged(@"IsSelected");
            }
        }

        /// <summary>
        /// Plain flag; nothing in this class reads it after the constructor sets it false.
        /// </summary>
        public bool IsHot
        {
            get { return m_objHeaderModel.IsHot; }
            set
            {
                if (m_objHeaderModel.IsHot == value)
                    return;

                m_objHeaderModel.IsHot = value;
                RaisePropertyChanged(@"IsHot");
            }
        }

        /// <summary>
        /// UpdateShowMonthStatus sets this to true when the header is selected; deselecting does
        /// not set it back to false.
        /// </summary>
        public bool IsShowMonth
        {
            get { return m_objHeaderModel.IsShowMonth; }
            set
            {
                if (m_objHeaderModel.IsShowMonth == value)
                    return;
                m_objHeaderModel.IsShowMonth = value;
                RaisePropertyChanged(@"IsShowMonth");
            }
        }

        /// <summary>
        /// False while the header is selected, so the month toggle is unavailable then; see
        /// UpdateShowMonthStatus.
        /// </summary>
        public bool IsShowMonthEnable
        {
            get { return m_objHeaderModel.IsShowMonthEnable; }
            set
            {
                if (m_objHeaderModel.IsShowMonthEnable == value)
                    return;
                m_objHeaderModel.IsShowMonthEnable = value;
                RaisePropertyChanged(@"IsShowMonthEnable");
            }
        }

        /// <summary>
        /// Argument of every outgoing event. It starts as "-", so events raised before a real
        /// expiry is assigned carry that placeholder.
        /// </summary>
        public string Expiry
        {
            get { return m_objHeaderModel.Expiry; }
            set
            {
                if (m_objHeaderModel.Expiry == value)
                    return;
                m_objHeaderModel.Expiry = value;
                RaisePropertyChanged(@"Expiry");
            }
        }

        public string Price
        {
            get { return m_objHeaderModel.Price; }
            set
            {
                if (m_objHeaderModel.Price == value)
                    return;
                m_objHeaderModel.Price = value;
                RaisePropertyChanged(@"Price");
            }
        }

        /// <summary>
        /// The constructor never assigns PriceChanged on the header, so its start value is whatever
        /// ProductHeader gives it.
        /// </summary>
        public string PriceChanged
        {
            get { return m_objHeaderModel.PriceChanged; }
            set
            {
                if (m_objHeaderModel.PriceChanged == value)
                    return;
                m_objHeaderModel.PriceChanged = value;
                RaisePropertyChanged(@"PriceChanged");
            }
        }

        /// <summary>
        /// Left unassigned on the header at construction, although the store's QuoteChanged starts
        /// as "-".
        /// </summary>
        public string QuoteChanged
        {
            get { return m_objHeaderModel.QuoteChanged; }
            set
            {
                if (m_objHeaderModel.QuoteChanged == value)
                    return;
                m_objHeaderModel.QuoteChanged = value;
                RaisePropertyChanged(@"QuoteChanged");
            }
        }

        public string QuotePercentageChanged
        {
            get { return m_objHeaderModel.QuotePercentageChanged; }
            set
            {
                if (m_objHeaderModel.QuotePercentageChanged == value)
                    return;
                m_objHeaderModel.QuotePercentageChanged = value;
                RaisePropertyChanged(@"QuotePercentageChanged");
            }
        }

        public string IV
        {
            get { return m_objHeaderModel.IV; }
            set
            {
                if (m_objHeaderModel.IV == value)
                    return;
                m_objHeaderModel.IV = value;
                RaisePropertyChanged(@"IV");
            }
        }

        public string IVChanged
        {
            get { return m_objHeaderModel.IVChanged; }
            set
            {
                if (m_objHeaderModel.IVChanged == value)
                    return;
                m_objHeaderModel.IVChanged = value;
                RaisePropertyChanged(@"IVChanged");
            }
        }

        /// <summary>
        /// Not set in the constructor; paired with IVValueChangedType, which also keeps its
        /// ProductHeader default.
        /// </summary>
        public string IVValueChanged
        {
            get { return m_objHeaderModel.IVValueChanged; }
            set
            {
                if (m_objHeaderModel.IVValueChanged == value)
                    return;
                m_objHeaderModel.IVValueChanged = value;
                RaisePropertyChanged(@"IVValueChanged");
            }
        }

        public string IVPercentageChanged
        {
            get { return m_objHeaderModel.IVPercentageChanged; }
            set
            {
                if (m_objHeaderModel.IVPercentageChanged == value)
                    return;
                m_objHeaderModel.IVPercentageChanged = value;
                RaisePropertyChanged(@"IVPercentageChanged");
            }
        }

        /// <summary>
        /// String setters compare with ==, which for strings is ordinal value equality, so
        /// assigning an equal string built elsewhere raises no PropertyChanged. A null value
        /// compares unequal to "-" and is stored.
        /// </summary>
        public string PSkw
        {
            get { return m_objHeaderModel.PSkw; }
            set
            {
                if (m_objHeaderModel.PSkw == value)
                    return;
                m_objHeaderModel.PSkw = value;
                RaisePropertyChanged(@"PSkw");
            }
        }
        public string PSkwChanged
        {
            get { return m_objHeaderModel.PSkwChanged; }
            set
            {
                if (m_objHeaderModel.PSkwChanged == value)
                    return;
                m_objHeaderModel.PSkwChanged = value;
                RaisePropertyChanged(@"PSkwChanged");
            }
        }

        public string PSkwPercentageChanged
        {
            get { return m_objHeaderModel.PSkwPercentageChanged; }
            set
            {
                if (m_objHeaderModel.PSkwPercentageChanged == value)
                    return;
                m_objHeaderModel.PSkwPercentageChanged = value;
                RaisePropertyChanged(@"PSkwPercentageChanged");
            }
        }

        public string CSkw
        {
            get { return m_objHeaderModel.CSkw; }
            set
            {
                if (m_objHeaderModel.CSkw == value)
                    return;
                m_objHeaderModel.CSkw = value;
                RaisePropertyChanged(@"CSkw");
            }
        }

        public string CSkwChanged
        {
            get { return m_objHeaderModel.CSkwChanged; }
            set
            {
                if (m_objHeaderModel.CSkwChanged == value)
                    return;
                m_objHeaderModel.CSkwChanged = value;
                RaisePropertyChanged(@"CSkwChanged");
            }
        }

        public string CSkwPercentageChanged
        {
            get { return m_objHeaderModel.CSkwPercentageChanged; }
            set
            {
                if (m_objHeaderModel.CSkwPercentageChanged == value)
                    return;
                m_objHeaderModel.CSkwPercentageChanged = value;
                RaisePropertyChanged(@"CSkwPercentageChanged");
            }
        }

        /// <summary>
        /// Spd and SpdPercent are among the nine fields IsStoreEmpty checks, but it reads them from
        /// the store, not these header values.
        /// </summary>
        public string Spd
        {
            get { return m_objHeaderModel.Spd; }
            set
            {
                if (m_objHeaderModel.Spd == value)
                    return;
                m_objHeaderModel.Spd = value;
                RaisePropertyChanged(@"Spd");
            }
        }

        public string SpdPercent
        {
            get { return m_objHeaderModel.SpdPercent; }
            set
            {
                if (m_objHeaderModel.SpdPercent == value)
                    return;
                m_objHeaderModel.SpdPercent = value;
                RaisePropertyChanged(@"SpdPercent");
            }
        }

        public string Days
        {
            get { return m_objHeaderModel.Days; }
            set
            {
                if (m_objHeaderModel.Days == value)
                    return;
                m_objHeaderModel.Days = value;
                RaisePropertyChanged(@"Days");
            }
        }

        /// <summary>
        /// ATV's header change fields start differently: ATVChanged as an empty string,
        /// ATVPercentageChanged as "-".
        /// </summary>
        public string ATV
        {
            get { return m_objHeaderModel.ATV; }
            set
            {
                if (m_objHeaderModel.ATV == value)
                    return;
                m_objHeaderModel.ATV = value;
                RaisePropertyChanged(@"ATV");
            }
        }

        public string ATVChanged
        {
            get { return m_objHeaderModel.ATVChanged; }
            set
            {
                if (m_objHeaderModel.ATVChanged == value)
                    return;
                m_objHeaderModel.ATVChanged = value;
                RaisePropertyChanged(@"ATVChanged");
            }
        }

        public string ATVPercentageChanged
        {
            get { return m_objHeaderModel.ATVPercentageChanged; }
            set
            {
                if (m_objHeaderModel.ATVPercentageChanged == value)
                    return;
                m_objHeaderModel.ATVPercentageChanged = value;
                RaisePropertyChanged(@"ATVPercentageChanged");
            }
        }

        public string CIV10
        {
            get { return m_objHeaderModel.CIV10; }
            set
            {
                if (m_objHeaderModel.CIV10 == value)
                    return;
                m_objHeaderModel.CIV10 = value;
                RaisePropertyChanged(@"CIV10");
            }
        }

        public string PIV10
        {
            get { return m_objHeaderModel.PIV10; }
            set
            {
                if (m_objHeaderModel.PIV10 == value)
                    return;
                m_objHeaderModel.PIV10 = value;
                RaisePropertyChanged(@"PIV10");
            }
        }

        public string CIV25
        {
            get { return m_objHeaderModel.CIV25; }
            set
            {
                if (m_objHeaderModel.CIV25 == value)
                    return;
                m_objHeaderModel.CIV25 = value;
                RaisePropertyChanged(@"CIV25");
            }
        }

        public string PIV25
        {
            get { return m_objHeaderModel.PIV25; }
            set
            {
                if (m_objHeaderModel.PIV25 == value)
                    return;
                m_objHeaderModel.PIV25 = value;
                RaisePropertyChanged(@"PIV25");
            }
        }

        /// <summary>
        /// FIV and its two change fields get "-" at construction; ResetUserValue resets only FIV
        /// itself on the User child.
        /// </summary>
        public string FIV
        {
            get { return m_objHeaderModel.FIV; }
            set
            {
                if (m_objHeaderModel.FIV == value)
                    return;
                m_objHeaderModel.FIV = value;
                RaisePropertyChanged(@"FIV");
            }
        }

        public string FIVChanged
        {
            get { return m_objHeaderModel.FIVChanged; }
            set
            {
                if (m_objHeaderModel.FIVChanged == value)
                    return;
                m_objHeaderModel.FIVChanged = value;
                RaisePropertyChanged(@"FIVChanged");
            }
        }

        public string FIVPercentageChanged
        {
            get { return m_objHeaderModel.FIVPercentageChanged; }
            set
            {
                if (m_objHeaderModel.FIVPercentageChanged == value)
                    return;
                m_objHeaderModel.FIVPercentageChanged = value;
                RaisePropertyChanged(@"FIVPercentageChanged");
            }
        }

        public string FCIV25
        {
            get { return m_objHeaderModel.FCIV25; }
            set
            {
                if (m_objHeaderModel.FCIV25 == value)
                    return;
                m_objHeaderModel.FCIV25 = value;
                RaisePropertyChanged(@"FCIV25");
            }
        }

        public string FPIV25
        {
            get { return m_objHeaderModel.FPIV25; }
            set
            {
                if (m_objHeaderModel.FPIV25 == value)
                    return;
                m_objHeaderModel.FPIV25 = value;
                RaisePropertyChanged(@"FPIV25");
            }
        }

        public string CTail
        {
            get { return m_objHeaderModel.CTail; }
            set
            {
                if (m_objHeaderModel.CTail == value)
                    return;
                m_objHeaderModel.CTail = value;
                RaisePropertyChanged(@"CTail");
            }
        }

        public string PTail
        {
            get { return m_objHeaderModel.PTail; }
            set
            {
                if (m_objHeaderModel.PTail == value)
                    return;
                m_objHeaderModel.PTail = value;
                RaisePropertyChanged(@"PTail");
            }
        }

        /// <summary>
        /// StraddleChanged and StraddlePercentageChanged are not touched by ResetUserValue, unlike
        /// Straddle.
        /// </summary>
        public string Straddle
        {
            get { return m_objHeaderModel.Straddle; }
            set
            {
                if (m_objHeaderModel.Straddle == value)
                    return;
                m_objHeaderModel.Straddle = value;
                RaisePropertyChanged(@"Straddle");
            }
        }

        public string StraddleChanged
        {
            get { return m_objHeaderModel.StraddleChanged; }
            set
            {
                if (m_objHeaderModel.StraddleChanged == value)
                    return;
                m_objHeaderModel.StraddleChanged = value;
                RaisePropertyChanged(@"StraddleChanged");
            }
        }

        public string StraddlePercentageChanged
        {
            get { return m_objHeaderModel.StraddlePercentageChanged; }
            set
            {
                if (m_objHeaderModel.StraddlePercentageChanged == value)
                    return;
                m_objHeaderModel.StraddlePercentageChanged = value;
                RaisePropertyChanged(@"StraddlePercentageChanged");
            }
        }

        /// <summary>
        /// HV5 through HV245 form one block; each has a placeholder in both models at construction
        /// and a reset on the User child in ResetUserValue.
        /// </summary>
        public string HV5
        {
            get { return m_objHeaderModel.HV5; }
            set
            {
                if (m_objHeaderModel.HV5 == value)
                    return;
                m_objHeaderModel.HV5 = value;
                RaisePropertyChanged(@"HV5");
            }
        }

        public string HV10
        {
            get { return m_objHeaderModel.HV10; }
            set
            {
                if (m_objHeaderModel.HV10 == value)
                    return;
                m_objHeaderModel.HV10 = value;
                RaisePropertyChanged(@"HV10");
            }
        }

        public string HV20
        {
            get { return m_objHeaderModel.HV20; }
            set
            {
                if (m_objHeaderModel.HV20 == value)
                    return;
                m_objHeaderModel.HV20 = value;
                RaisePropertyChanged(@"HV20");
            }
        }

        public string HV30
        {
            get { return m_objHeaderModel.HV30; }
            set
            {
                if (m_objHeaderModel.HV30 == value)
                    return;
                m_objHeaderModel.HV30 = value;
                RaisePropertyChanged(@"HV30");
            }
        }

        public string HV40
        {
            get { return m_objHeaderModel.HV40; }
            set
            {
                if (m_objHeaderModel.HV40 == value)
                    return;
                m_objHeaderModel.HV40 = value;
                RaisePropertyChanged(@"HV40");
            }
        }

        public string HV60
        {
            get { return m_objHeaderModel.HV60; }
            set
            {
                if (m_objHeaderModel.HV60 == value)
                    return;
                m_objHeaderModel.HV60 = value;
                RaisePropertyChanged(@"HV60");
            }
        }

        public string HV80
        {
            get { return m_objHeaderModel.HV80; }
            set
            {
                if (m_objHeaderModel.HV80 == value)
                    return;
                m_objHeaderModel.HV80 = value;
                RaisePropertyChanged(@"HV80");
            }
        }

        public string HV90
        {
            get { return m_objHeaderModel.HV90; }
            set
            {
                if (m_objHeaderModel.HV90 == value)
                    return;
                m_objHeaderModel.HV90 = value;
                RaisePropertyChanged(@"HV90");
            }
        }

        public string HV120
        {
            get { return m_objHeaderModel.HV120; }
            set
            {
                if (m_objHeaderModel.HV120 == value)
                    return;
                m_objHeaderModel.HV120 = value;
                RaisePropertyChanged(@"HV120");
            }
        }

        public string HV180
        {
            get { return m_objHeaderModel.HV180; }
            set
            {
                if (m_objHeaderModel.HV180 == value)
                    return;
                m_objHeaderModel.HV180 = value;
                RaisePropertyChanged(@"HV180");
            }
        }

        public string HV245
        {
            get { return m_objHeaderModel.HV245; }
            set
            {
                if (m_objHeaderModel.HV245 == value)
                    return;
                m_objHeaderModel.HV245 = value;
                RaisePropertyChanged(@"HV245");
            }
        }

        /// <summary>
        /// TDate, TDTime and DTime are reset to "-" in both models and in the User child, like the
        /// numeric figures.
        /// </summary>
        public string TDate
        {
            get { return m_objHeaderModel.TDate; }
            set
            {
                if (m_objHeaderModel.TDate == value)
                    return;
                m_objHeaderModel.TDate = value;
                RaisePropertyChanged(@"TDate");
            }
        }

        public string TDTime
        {
            get { return m_objHeaderModel.TDTime; }
            set
            {
                if (m_objHeaderModel.TDTime == value)
                    return;
                m_objHeaderModel.TDTime = value;
                RaisePropertyChanged(@"TDTime");
            }
        }

        public string DTime
        {
            get { return m_objHeaderModel.DTime; }
            set
            {
                if (m_objHeaderModel.DTime == value)
                    return;
                m_objHeaderModel.DTime = value;
                RaisePropertyChanged(@"DTime");
            }
        }
        //- EWMA HV
        public string HV5_EWMA
        {
            get { return m_objHeaderModel.HV5_EWMA; }
            set
            {
                if (m_objHeaderModel.HV5_EWMA == value)
                    return;
                m_objHeaderModel.HV5_EWMA = value;
                RaisePropertyChanged(@"HV5_EWMA");
            }
        }

        public string HV10_EWMA
        {
            // The EWMA block mirrors the HV block field for field, with the same "-" start and the
            // same User reset.
            get { return m_objHeaderModel.HV10_EWMA; }
            set
            {
                if (m_objHeaderModel.HV10_EWMA == value)
                    return;
                m_objHeaderModel.HV10_EWMA = value;
                RaisePropertyChanged(@"HV10_EWMA");
            }
        }

        public string HV20_EWMA
        {
            get { return m_objHeaderModel.HV20_EWMA; }
            set
            {
                if (m_objHeaderModel.HV20_EWMA == value)
                    return;
                m_objHeaderModel.HV20_EWMA = value;
                RaisePropertyChanged(@"HV20_EWMA");
            }
        }

        public string HV30_EWMA
        {
            get { return m_objHeaderModel.HV30_EWMA; }
            set
            {
                if (m_objHeaderModel.HV30_EWMA == value)
                    return;
                m_objHeaderModel.HV30_EWMA = value;
                RaisePropertyChanged(@"HV30_EWMA");
            }
        }

        public string HV40_EWMA
        {
            get { return m_objHeaderModel.HV40_EWMA; }
            set
            {
                if (m_objHeaderModel.HV40_EWMA == value)
                    return;
                m_objHeaderModel.HV40_EWMA = value;
                RaisePropertyChanged(@"HV40_EWMA");
            }
        }

        public string HV60_EWMA
        {
            get { return m_objHeaderModel.HV60_EWMA; }
            set
            {
                if (m_objHeaderModel.HV60_EWMA == value)
                    return;
                m_objHeaderModel.HV60_EWMA = value;
                RaisePropertyChanged(@"HV60_EWMA");
            }
        }

        public string HV80_EWMA
        {
            get { return m_objHeaderModel.HV80_EWMA; }
            set
            {
                if (m_objHeaderModel.HV80_EWMA == value)
                    return;
                m_objHeaderModel.HV80_EWMA = value;
                RaisePropertyChanged(@"HV80_EWMA");
            }
        }

        public string HV90_EWMA
        {
            get { return m_objHeaderModel.HV90_EWMA; }
            set
            {
                if (m_objHeaderModel.HV90_EWMA == value)
                    return;
                m_objHeaderModel.HV90_EWMA = value;
                RaisePropertyChanged(@"HV90_EWMA");
            }
        }

        public string HV120_EWMA
        {
            get { return m_objHeaderModel.HV120_EWMA; }
            set
            {
                if (m_objHeaderModel.HV120_EWMA == value)
                    return;
                m_objHeaderModel.HV120_EWMA = value;
                RaisePropertyChanged(@"HV120_EWMA");
            }
        }

        public string HV180_EWMA
        {
            get { return m_objHeaderModel.HV180_EWMA; }
            set
            {
                if (m_objHeaderModel.HV180_EWMA == value)
                    return;
                m_objHeaderModel.HV180_EWMA = value;
                RaisePropertyChanged(@"HV180_EWMA");
            }
        }

        public string HV245_EWMA
        {
            get { return m_objHeaderModel.HV245_EWMA; }
            set
            {
                if (m_objHeaderModel.HV245_EWMA == value)
                    return;
                m_objHeaderModel.HV245_EWMA = value;
                RaisePropertyChanged(@"HV245_EWMA");
            }
        }
        //- YZ HV

        public string HV5_YZ
        {
            get { return m_objHeaderModel.HV5_YZ; }
            set
            {
                if (m_objHeaderModel.HV5_YZ == value)
                    return;
                m_objHeaderModel.HV5_YZ = value;
                RaisePropertyChanged(@"HV5_YZ");
            }
        }

        public string HV10_YZ
        {
            // The YZ block follows the same pattern as the HV and EWMA blocks.
            get { return m_objHeaderModel.HV10_YZ; }
            set
            {
                if (m_objHeaderModel.HV10_YZ == value)
                    return;
                m_objHeaderModel.HV10_YZ = value;
                RaisePropertyChanged(@"HV10_YZ");
            }
        }

        public string HV20_YZ
        {
            get { return m_objHeaderModel.HV20_YZ; }
            set
            {
                if (m_objHeaderModel.HV20_YZ == value)
                    return;
                m_objHeaderModel.HV20_YZ = value;
                RaisePropertyChanged(@"HV20_YZ");
            }
        }

        public string HV30_YZ
        {
            get { return m_objHeaderModel.HV30_YZ; }
            set
            {
                if (m_objHeaderModel.HV30_YZ == value)
                    return;
                m_objHeaderModel.HV30_YZ = value;
                RaisePropertyChanged(@"HV30_YZ");
            }
        }

        public string HV40_YZ
        {
            get { return m_objHeaderModel.HV40_YZ; }
            set
            {
                if (m_objHeaderModel.HV40_YZ == value)
                    return;
                m_objHeaderModel.HV40_YZ = value;
                RaisePropertyChanged(@"HV40_YZ");
            }
        }

        public string HV60_YZ
        {
            get { return m_objHeaderModel.HV60_YZ; }
            set
            {
                if (m_objHeaderModel.HV60_YZ == value)
                    return;
                m_objHeaderModel.HV60_YZ = value;
                RaisePropertyChanged(@"HV60_YZ");
            }
        }

        public string HV80_YZ
        {
            get { return m_objHeaderModel.HV80_YZ; }
            set
            {
                if (m_objHeaderModel.HV80_YZ == value)
                    return;
                m_objHeaderModel.HV80_YZ = value;
                RaisePropertyChanged(@"HV80_YZ");
            }
        }

        public string HV90_YZ
        {
            get { return m_objHeaderModel.HV90_YZ; }
            set
            {
                if (m_objHeaderModel.HV90_YZ == value)
                    return;
                m_objHeaderModel.HV90_YZ = value;
                RaisePropertyChanged(@"HV90_YZ");
            }
        }

        public string HV120_YZ
        {
            get { return m_objHeaderModel.HV120_YZ; }
            set
            {
                if (m_objHeaderModel.HV120_YZ == value)
                    return;
                m_objHeaderModel.HV120_YZ = value;
                RaisePropertyChanged(@"HV120_YZ");
            }
        }

        public string HV180_YZ
        {
            get { return m_objHeaderModel.HV180_YZ; }
            set
            {
                if (m_objHeaderModel.HV180_YZ == value)
                    return;
                m_objHeaderModel.HV180_YZ = value;
                RaisePropertyChanged(@"HV180_YZ");
            }
        }

        public string HV245_YZ
        {
            get { return m_objHeaderModel.HV245_YZ; }
            set
            {
                if (m_objHeaderModel.HV245_YZ == value)
                    return;
                m_objHeaderModel.HV245_YZ = value;
                RaisePropertyChanged(@"HV245_YZ");
            }
        }

        /// <summary>
        /// Constant: this view model reports false whatever its state.
        /// </summary>
        public bool IsChild => false;

        /// <summary>
        /// Created white on the UI thread in the constructor. A brush built on another thread and
        /// not frozen cannot be used by the WPF view.
        /// </summary>
        public SolidColorBrush ExpiryColor
        {
            get { return m_objHeaderModel.ExpiryColor; }
            set
            {
                if (m_objHeaderModel.ExpiryColor == value)
                    return;

                m_objHeaderModel.ExpiryColor = value;
                RaisePropertyChanged(@"ExpiryColor");
            }
        }

        /// <summary>
        /// Starts as FitType.None on the header. It is separate from the FitType keys of
        /// m_mapChild; GetChild never reads it.
        /// </summary>
        public FitType FitType
        {
            get { return m_objHeaderModel.FitType; }
            set
            {
                if (m_objHeaderModel.FitType == value)
                    return;
                m_objHeaderModel.FitType = value;
                RaisePropertyChanged(@"FitType");
            }
        }

        public ChangedType IVValueChangedType
        {
            get { return m_objHeaderModel.IVValueChangedType; }
            set
            {
                if (m_objHeaderModel.IVValueChangedType == value)
                    return;
                m_objHeaderModel.IVValueChangedType = value;
                RaisePropertyChanged(@"IVValueChangedType");
            }
        }

        /// <summary>
        /// Like IVValueChangedType, never set in this class, so it holds the ProductHeader default
        /// until the owner assigns it.
        /// </summary>
        public ChangedType PriceChangedType
        {
            get { return m_objHeaderModel.PriceChangedType; }
            set
            {
                if (m_objHeaderModel.PriceChangedType == value)
                    return;
                m_objHeaderModel.PriceChangedType = value;
                RaisePropertyChanged(@"PriceChangedType");
            }
        }

        /// <summary>
        /// Each returns the readonly instance built in the constructor, so bindings always see the
        /// same command object.
        /// </summary>
        public ICommand IsExpandCommand => m_objIsExpandCommand;

        public ICommand LockCommand => m_objLockCommand;

        public ICommand SaveCommand => m_objSaveCommand;

        public ICommand DeleteCommand => m_objDeleteCommand;

        public ICommand SnapToAutofitCommand => m_objSnapToAutofitCommand;

        public ICommand SnapToSettleCommand => m_objSnapToSettleCommand;

        public ICommand SnapToHistoricalCommand => m_objSnapToHistoricalCommand;

        public ICommand MonthCommand => m_objMonthCommand;

        public ICommand IsShowMonthChangedCommand => m_objIsShowMonthChangedCommand;

        public ICommand SettingCommand => m_objSettingCommand;
        #endregion
        #region public Function

        /// <summary>
        /// Routes through the IsExpand setter, so the children's IsShow follows the new value.
        /// </summary>
        private void OnIsExpandClick()
        {
            IsExpand = !IsExpand;
        }

        /// <summary>
        /// Public, and also called from four setters here. Copies IsExpand into each child's
        /// IsShow; with no children it does nothing.
        /// </summary>
        public void UpdateChildDisplay()
        {
            foreach(var item in m_mapChild)
            {
                item.Value.IsShow = IsExpand;
            }
        }

        /// <summary>
        /// Returns the store instance itself, not a copy, so changes a caller makes to it alter
        /// what IsStoreEmpty, Save and Lock work with.
        /// </summary>
        public ProductHeader getStoreData()
        {
            return m_objStoreModel;
        }

        /// <summary>
        /// Passes objData as the second argument of CopyProductData both for the store and, if
        /// present, for the User child, so the snapshot and the visible User row receive the same
        /// data. The enable flags are not updated here.
        /// </summary>
        public void SetStoreData(ProductHeader objData)
        {
            // Looked up before copying; without a User child only the store receives objData.
            var objChild = GetChild(FitType.User);
            GlobalFunction.CopyProductData(m_objStoreModel, objData);
            if (objChild != null)
                GlobalFunction.CopyProductData(objChild, objData);
        }

        /// <summary>
        /// Blanks every figure of the User child back to "-", going through its properties so the
        /// view updates. The store and the header are untouched, change fields such as PSkwChanged
        /// are not assigned, and with no User child it does nothing.
        /// </summary>
        private void ResetUserValue()
        {
            ProductDataViewModel objChild = GetChild(FitType.User);

            if (objChild != null)
            {
                objChild.Price = "-";
                objChild.IV = "-";
                objChild.PSkw = "-";
                objChild.CSkw = "-";
                objChild.Spd = "-";
                objChild.Days = "-";
                objChild.SpdPercent = "-";
                objChild.ATV = "-";

                objChild.CIV10 = "-";
                objChild.CIV25 = "-";
                objChild.PIV10 = "-";
                objChild.PIV25 = "-";

                objChild.FIV = "-";
                objChild.FCIV25 = "-";
                objChild.FPIV25 = "-";

                objChild.CTail = "-";
                objChild.PTail = "-";

                objChild.Straddle = "-";
                //- HV
                objChild.HV5 = "-";
                objChild.HV10 = "-";
                objChild.HV20 = "-";
                objChild.HV30 = "-";
                objChild.HV40 = "-";
                objChild.HV60 = "-";
                objChild.HV80 = "-";
                objChild.HV90 = "-";
                objChild.HV120 = "-";
                objChild.HV180 = "-";
                objChild.HV245 = "-";

                objChild.TDate = "-";
                objChild.TDTime = "-";
                objChild.DTime = "-";
                //- EWMA HV
                objChild.HV5_EWMA = @"-";
                objChild.HV10_EWMA = @"-";
                objChild.HV20_EWMA = @"-";
                objChild.HV30_EWMA = @"-";
                objChild.HV40_EWMA = @"-";
                objChild.HV60_EWMA = @"-";
                objChild.HV80_EWMA = @"-";
                objChild.HV90_EWMA = @"-";
                objChild.HV120_EWMA = @"-";
                objChild.HV180_EWMA = @"-";
                objChild.HV245_EWMA = @"-";
                //- YZ HV
                objChild.HV5_YZ = @"-";
                objChild.HV10_YZ = @"-";
                objChild.HV20_YZ = @"-";
                objChild.HV30_YZ = @"-";
                objChild.HV40_YZ = @"-";
                objChild.HV60_YZ = @"-";
                objChild.HV80_YZ = @"-";
                objChild.HV90_YZ = @"-";
                objChild.HV120_YZ = @"-";
                objChild.HV180_YZ = @"-";
                objChild.HV245_YZ = @"-";

            }
        }

        /// <summary>
        /// True only when all nine listed store fields are exactly "-". One real value makes it
        /// false: Price "12.5" with the other eight at "-" returns false, and callers then enable
        /// Save, Delete and Edit. Fields outside the nine, such as CIV10, are ignored.
        /// </summary>
        private bool IsStoreEmpty()
        {
            if (m_objStoreModel.Price == @"-" &&
                m_objStoreModel.IV == @"-" &&
                m_objStoreModel.PSkw == @"-" &&
                m_objStoreModel.CSkw == @"-" &&
                m_objStoreModel.Spd == @"-" &&
                m_objStoreModel.SpdPercent == @"-" &&
                m_objStoreModel.Days == @"-" &&
                m_objStoreModel.ATV == @"-" &&
                m_objStoreModel.ATVChanged == @"-"
                )
                return true;
            return false;
        }

        /// <summary>
        /// Flips the lock, then acts on the new state. Locking calls CopyProductData with the User
        /// child first and the store second, the reverse of OnSaveClick. Unlocking copies nothing
        /// and only sets Save, Delete and Edit from IsStoreEmpty.
        /// </summary>
        private void OnLockClick()
        {
            IsLock = !IsLock;
            if (IsLock)
            {
                var objChild = GetChild(FitType.User);
                // Without a User child, locking just changes the flag.
                if (objChild != null)
                {
                    GlobalFunction.CopyProductData(objChild, m_objStoreModel);
                }
            }
            else
            {
                // A store still full of placeholders keeps the three controls disabled after
                // unlocking; any saved value among the nine checked fields enables them.
                if (IsStoreEmpty())
                {
                    EnableControl(false);
                }
                else
                {
                    EnableControl(true);
                }
            }
            
        }

        /// <summary>
        /// Only raises OnSetting with Expiry; no local state changes.
        /// </summary>
        private void OnSettingClick()
        {
            OnSetting?.Invoke(Expiry);
        }

        /// <summary>
        /// One child per FitType. Initialized as a field, so it exists before the constructor body
        /// runs.
        /// </summary>
        private Dictionary<FitType, ProductDataViewModel> m_mapChild = new Dictionary<FitType, ProductDataViewModel>();

        /// <summary>
        /// Indexer assignment replaces a child already stored under enumType instead of throwing.
        /// The cell-click subscription is added on every call and never removed, so a replaced
        /// child still raises OnMonthClick through this header, and a child added twice raises it
        /// twice per click. IsShow and IsSelected are not pushed to the new child here.
        /// </summary>
        public void AddChild(FitType enumType,ProductDataViewModel objData)
        {
            m_mapChild[enumType] = objData;
            objData.OnCellClick += ObjData_OnCellClick;
        }

        /// <summary>
        /// Forwards a child's cell click as a month click for this header's Expiry.
        /// </summary>
        private void ObjData_OnCellClick()
        {
            OnMonthNotify();
        }

        /// <summary>
        /// Returns null for an unregistered FitType; every caller in this class checks for null
        /// before using the result.
        /// </summary>
        public ProductDataViewModel GetChild(FitType enumType)
        {
            if (m_mapChild.ContainsKey(enumType))
            {
                return m_mapChild[enumType];
            }
            return null;
        }

        /// <summary>
        /// Calls CopyProductData with the store first and the User child second, then sets the
        /// enable flags from the store and finally raises OnSaved. Enabling is decided after the
        /// copy, so it reflects what was just saved. Without a User child the store is unchanged,
        /// but the flags and the event still happen.
        /// </summary>
        private void OnSaveClick()
        {
            var objChild = GetChild(FitType.User);
            if (objChild != null)
            {
                GlobalFunction.CopyProductData(m_objStoreModel, objChild);
            }

            if (IsStoreEmpty())
            {
                EnableControl(false);
            }
            else
            {
                EnableControl(true);
            }

            // Raised even when no User child exists and nothing was copied.
            OnSaved?.Invoke(Expiry);
        }

        /// <summary>
        /// Sets the enable flags from the store before anything changes, then blanks only the User
        /// child and raises OnDeleted. The store itself is not cleared here, so a store holding
        /// data keeps Save, Delete and Edit enabled.
        /// </summary>
        private void OnDeleteClick()
        {
            if (IsStoreEmpty())
            {
                EnableControl(false);
            }
            else
            {
                EnableControl(true);
            }
            // Runs after the enable check, and since it never touches the store the check's result
            // would be the same either way.
            ResetUserValue();
            OnDeleted?.Invoke(Expiry);
        }

        /// <summary>
        /// Calls CopyProductData with the User child first and this header second. Enabling and
        /// OnSnappedAutofit sit inside the null check, so without a User child the command does
        /// nothing at all.
        /// </summary>
        private void OnSnapToAutofit()
        {
            var objChild = GetChild(FitType.User);
            if (objChild != null)
            {
                GlobalFunction.CopyProductData(objChild, this);
                // Enables unconditionally, even when the store is still empty, since the User row
                // now holds header values.
                EnableControl(true);
                OnSnappedAutofit?.Invoke(Expiry);
            }
        }

        /// <summary>
        /// Needs both the Settlement and User children; if either is missing, nothing is copied,
        /// enabled or raised.
        /// </summary>
        private void OnSnapToSettle()
        {
            var objSettlement = GetChild(FitType.Settlement);
            var objUser = GetChild(FitType.User);

            if (objSettlement != null && objUser != null)
            {
                // Settlement is the second argument and User the first, the same order
                // OnSnapToAutofit uses with the header.
                GlobalFunction.CopyProductData(objUser, objSettlement);
                EnableControl(true);
                OnSnappedSettle?.Invoke(Expiry);
            }
        }

        /// <summary>
        /// Unlike the other snaps it needs no child and copies nothing itself: it enables the
        /// controls and raises OnRequestHistorical with Expiry.
        /// </summary>
        private void OnSnapToHistorical()
        {
            EnableControl(true);
            OnRequestHistorical?.Invoke(Expiry);
        }

        /// <summary>
        /// Shared by MonthCommand and every child's cell click.
        /// </summary>
        private void OnMonthNotify()
        {
            OnMonthClick?.Invoke(Expiry);
        }

        /// <summary>
        /// Raises the event only; IsShowMonth is left to whatever the binding has already set.
        /// </summary>
        private void OnIsShowMonthChanged()
        {
            OnShowMonthClick?.Invoke();
        }

        /// <summary>
        /// Sets the three flags as a group. Each setter that sees a change also re-runs
        /// UpdateChildDisplay, so one call can refresh the children up to three times.
        /// </summary>
        private void EnableControl(bool bIsEnabled )
        {
            SaveIsEnabled = bIsEnabled;
            DeleteIsEnabled = bIsEnabled;
            EditIsEnabled = bIsEnabled;
        }

        /// <summary>
        /// Selecting forces the month column on and disables its toggle; deselecting only
        /// re-enables the toggle and leaves IsShowMonth as it was. Example: selecting a header with
        /// the column hidden gives IsShowMonth true and IsShowMonthEnable false; deselecting then
        /// gives true and true.
        /// </summary>
        private void UpdateShowMonthStatus()
        {  
            if (IsSelected)
            {
                // Set through the property, so PropertyChanged is raised but OnShowMonthClick is
                // not; only IsShowMonthChangedCommand raises that.
                IsShowMonth = true;
                IsShowMonthEnable = false;
            }
            else
            {
                IsShowMonthEnable = true;
            }

            // Every registered child receives the same IsSelected, whether the header was selected
            // or deselected.
            foreach(var objChild in m_mapChild)
            {
                objChild.Value.IsSelected = IsSelected;
            }         
        }

        #endregion

    }
}
