// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// the NetOffice base proxy. Every proxy points at a node of the loaded mailbox (Model.Mailbox).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NetOffice.OutlookApi.Model;

namespace NetOffice
{
    /// <summary>
    /// Base of every proxy. Proxies handed out by a proxy are its children and are disposed with it,
    /// as NetOffice does; disposing is idempotent and never touches the mailbox data.
    /// </summary>
    public class COMObject : IDisposable
    {
        private readonly List<COMObject> m_children = new List<COMObject>();
        private COMObject m_parentObject;

        internal COMObject(COMObject parentObject, Node node, Mailbox mailbox = null)
        {
            Data = node;
            Box = mailbox ?? parentObject?.Box;
            m_parentObject = parentObject;
            parentObject?.AddChild(this);
        }

        /// <summary>Takes the place of <paramref name="replacedObject"/> (used by subclassing wrappers).</summary>
        public COMObject(COMObject replacedObject)
            : this(replacedObject.m_parentObject, replacedObject.Data, replacedObject.Box)
        {
            m_parentObject?.RemoveChildObject(replacedObject);
        }

        /// <summary>The mailbox data this proxy shows.</summary>
        internal Node Data { get; }

        internal Mailbox Box { get; }

        public bool IsDisposed { get; private set; }

        public bool IsCurrentlyDisposing { get; private set; }

        internal string S([CallerMemberName] string field = null) => Data[field];

        internal DateTime D([CallerMemberName] string field = null) => Mailbox.Date(Data[field]);

        internal bool B([CallerMemberName] string field = null) => Data[field] == "true" || Data[field] == "1";

        internal int I([CallerMemberName] string field = null) => int.TryParse(Data[field], out var value) ? value : 0;

        internal T E<T>(T defaultValue, [CallerMemberName] string field = null) where T : struct => Mailbox.Parse(Data[field], defaultValue);

        /// <summary>The element at a 1-based collection index.</summary>
        internal static T At<T>(List<T> list, int index)
        {
            return index >= 1 && index <= list.Count ? list[index - 1] : throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
        }

        private void AddChild(COMObject child)
        {
            lock (m_children)
            {
                m_children.Add(child);
            }
        }

        public void RemoveChildObject(COMObject childObject)
        {
            lock (m_children)
            {
                m_children.Remove(childObject);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposeEventBinding)
        {
            if (IsDisposed || IsCurrentlyDisposing)
            {
                return;
            }
            IsCurrentlyDisposing = true;
            COMObject[] children;
            lock (m_children)
            {
                children = m_children.ToArray();
                m_children.Clear();
            }
            foreach (var child in children)
            {
                child.Dispose(disposeEventBinding);
            }
            m_parentObject?.RemoveChildObject(this);
            m_parentObject = null;
            IsDisposed = true;
            IsCurrentlyDisposing = false;
        }
    }

    /// <summary>Marks the Office versions that support a member.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SupportByVersionAttribute : Attribute
    {
        public SupportByVersionAttribute(string name, params double[] versions)
        {
        }
    }
}
