// Stand-in for Puzzle.Predefine.Domains.Widget (Puzzle platform): the base of a hosted widget,
// with the members VolCurveManagerView overrides or calls. The platform is a host program,
// so this is a plain stand-in: the host part sets MdiWindow and posts platform messages.
using System;
using System.Windows.Controls;
using Puzzle.Predefine.Interfaces;

namespace Puzzle.Predefine.Domains
{
    public class Widget : UserControl
    {
        private readonly string m_strChannelId = Guid.NewGuid().ToString();

        protected IMdiWindow mdiWindow;

        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
            set { mdiWindow = value; }
        }

        public string GetChannelId()
        {
            return m_strChannelId;
        }

        public virtual string GetSettingString()
        {
            return "";
        }

        public virtual void SetSettingString(string setting)
        {
        }

        public virtual void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>The platform delivers a message of its event platform to the widget.</summary>
        public void PostEventPlatformMessage(object obj)
        {
            OnEventPlatformMessage(obj);
        }

        protected virtual void OnEventPlatformMessage(object obj)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
