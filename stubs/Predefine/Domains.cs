// Stand-in for the Puzzle platform's domain classes (Puzzle.Predefine.Domains, .Enum, .Command,
// .Utilities): plain data holders and helpers with the members VolCurveManager uses.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;

namespace Puzzle.Predefine.Enum
{
    public enum EventPlatformChannelEnum
    {
        AddTab
    }
}

namespace Puzzle.Predefine.Domains
{
    public class ExchangeInfo
    {
        public string Code { get; set; }
    }

    /// <summary>One option class: its months, its option symbols and its hot month.</summary>
    public class ClassTypeInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string HOT { get; set; }

        public ExchangeInfo ExchangeInfo { get; set; }

        public List<string> MonthList { get; set; } = new List<string>();

        public HashSet<SymbolInfoBase> SymbolInfoHashSet { get; set; } = new HashSet<SymbolInfoBase>();
    }

    public class SymbolInfoBase
    {
        public string Symbol { get; set; }
    }

    public class SettlementSymbolInfo : SymbolInfoBase
    {
        public string Month { get; set; }
    }

    public class EventPlatformArgs
    {
        public string Guid { get; set; }

        public Puzzle.Predefine.Enum.EventPlatformChannelEnum EventPlatformChannel { get; set; }

        public object Args { get; set; }
    }

    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public bool IsAddNewTab { get; set; }
    }

    public class OpenWidgetEventPlatformArgs
    {
    }
}

namespace Puzzle.Predefine.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action m_objExecute;

        public RelayCommand(Action objExecute)
        {
            m_objExecute = objExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_objExecute();
        }
    }
}

namespace Puzzle.Predefine.Utilities
{
    public static class Utility
    {
        public static string SerializableToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializableFromJson<T>(string strJson)
        {
            return JsonConvert.DeserializeObject<T>(strJson);
        }
    }
}
