/*
 * Supplies read-only text for a balance info popup from the global App.saldo and App.requestStatus
 * objects. The constructor looks up a reason title in the local database and decides whether the
 * order and cost center rows are shown; those three values stay fixed for the instance. The
 * remaining getters read the globals each time they are evaluated. The three numbered balance rows
 * come from the first three entries of SaldoInfoDic when it exists. Otherwise they fall back to
 * online balance, today's sum and balance, with fixed labels. The class has no base type and
 * raises no change notifications.
 */
using zendavio.time.Data;
using zendavio.time.Models;

namespace zendavio.time.ViewModels
{
    public class SaldoInfoPopupViewModel
    {
        public SaldoInfoPopupViewModel()
        {
            SetReason();
            SetOrderDisplay();
            SetCostCenterDisplay();
        }
        private bool orderDisplay;
        private bool costCenterDisplay;
        /// <summary>
        /// A row is shown only when the value has non-whitespace text. This is decided once at
        /// construction, while the Order and CostCenter getters read live values.
        /// </summary>
        private void SetCostCenterDisplay()
        {
            if (string.IsNullOrWhiteSpace(App.saldo.CostCenter))
            {
                costCenterDisplay = false;
            }
            else
            {
                costCenterDisplay = true;
            }
        }
        private void SetOrderDisplay()
        {
            if (string.IsNullOrWhiteSpace(App.saldo.Order))
            {
                orderDisplay = false;
            }
            else
            {
                orderDisplay = true;
            }
        }

        /// <summary>
        /// Reason stays " - " when no entry matches the request's ReasonId. The loop does not stop
        /// at a match, so with duplicate ids the last match wins.
        /// </summary>
        private void SetReason()
        {
            int reasonId = App.requestStatus.ReasonId;
            TimeDatabase tdb = new();
            // Blocks the calling thread until the reasons are loaded, so the constructor does not
            // return before that. An exception from the query surfaces wrapped in an
            // AggregateException.
            List<ReasonModel> reasons = Task.Run(async () => await tdb.GetReasons()).Result;            
            Reason = " - ";
            foreach (ReasonModel reason in reasons)
            {
                if (reason.ReasonId.Equals(reasonId))
                {
                    Reason = reason.ReasonTitel;
                }
            }
        }

        public DateTime LastUpdate
        {
            get { return App.saldo.LastUpdate; }
        }

        public string FirstOrderSaldoInfo 
        {
            get 
            {
                // There are three cases: a dictionary with at least one entry gives its first
                // value, an empty dictionary gives an empty string, and no dictionary falls back
                // to OnlineSaldo or "--:--".
                if(App.saldo.SaldoInfoDic != null)
                {
                    if (App.saldo.SaldoInfoDic.Count > 0)
                    {
                        // Position is the collection's enumeration order. The matching title
                        // getter uses the same index, so key and value stay paired.
                        return App.saldo.SaldoInfoDic.ElementAt(0).Value;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    // Uses IsNullOrEmpty, so a whitespace-only OnlineSaldo is returned as is,
                    // whereas Sum and Saldo below use IsNullOrWhiteSpace.
                    if(!string.IsNullOrEmpty(App.saldo.OnlineSaldo))
                    {
                        return App.saldo.OnlineSaldo;
                    }
                    return "--:--";
                }
            }
        }

        public string FirstOrderSaldoTitel
        {
            get
            {
                if (App.saldo.SaldoInfoDic != null)
                {
                    if (App.saldo.SaldoInfoDic.Count > 0)
                    {
                        // Keys get a colon appended to match the fixed fallback titles; for
                        // example, the key "Saldo" becomes "Saldo:".
                        return App.saldo.SaldoInfoDic.ElementAt(0).Key + ":";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return "Saldo online:";
                }
            }
        }
        public string SecondOrderSaldoInfo
        {
            get 
            {
                if (App.saldo.SaldoInfoDic != null)
                {
                    // For example, with two entries this check passes and index 1 is shown, while
                    // the third row's Count > 2 check fails and that row shows empty text.
                    if (App.saldo.SaldoInfoDic.Count > 1)
                    {
                        return App.saldo.SaldoInfoDic.ElementAt(1).Value;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    if(!string.IsNullOrWhiteSpace(App.saldo.Sum))
                    {
                        return App.saldo.Sum;
                    }
                    return "--:--";
                }

            }
        }

        public string SecondOrderSaldoTitel
        {
            get
            {
                if (App.saldo.SaldoInfoDic != null)
                {
                    if (App.saldo.SaldoInfoDic.Count > 1)
                    {
                        return App.saldo.SaldoInfoDic.ElementAt(1).Key + ":";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return "Summe heute:";
                }
            }
        }
        public string ThirdOrderSaldoInfo
        {
            get 
            {
                if (App.saldo.SaldoInfoDic != null)
                {
                    if (App.saldo.SaldoInfoDic.Count > 2)
                    {
                        return App.saldo.SaldoInfoDic.ElementAt(2).Value;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    if(!string.IsNullOrWhiteSpace(App.saldo.Saldo))
                    {
                        return App.saldo.Saldo;
                    }
                    return "--:--";
                }
            }
        }

        public string ThirdOrderSaldoTitel
        {
            get
            {
                if (App.saldo.SaldoInfoDic != null)
                {
                    if (App.saldo.SaldoInfoDic.Count > 2)
                    {
                        return App.saldo.SaldoInfoDic.ElementAt(2).Key + ":";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return "Saldo:";
                }
            }
        }
        public bool OrderDisplay
        {
            get { return orderDisplay; }
        }
        public string Order
        {
            get { return App.saldo.Order; }
        }

        public bool CostCenterDisplay
        {
            get { return costCenterDisplay; }
        }
        public string CostCenter
        {
            get { return App.saldo.CostCenter; }
        }

        public string Time
        {
            get { return App.saldo.Time; }
        }

        public string Status
        {
            get 
            {
                // Any status string other than the exact, case-sensitive name of ClockedIn counts
                // as absent. A null Status throws here.
                if(!App.requestStatus.Status.Equals(RequestStatusEnum.ClockedIn.ToString()))
                {
                    return "Abwesend";
                }
                return "Anwesend";
            }
        }

        /// <summary>
        /// Public setter, but within this class it is set only by SetReason during construction.
        /// </summary>
        public string Reason { get; set; }
    }
}
