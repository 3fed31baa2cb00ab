// Part of the stand-in for the platform: the cells of the graphic editor control or of a parent cell (PELTELOR.ElreVia.Controls.Controls).
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class GfxCellCollection : IEnumerable, IEnumerable<GfxCell>
    {
        private List<GfxCell> _list = new List<GfxCell>();
        private GfxEdControl _control;
        private GfxCell _owner;

        public GfxCellCollection()
        {
        }

        internal GfxCellCollection(GfxEdControl control, GfxCell owner)
        {
            _control = control;
            _owner = owner;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public GfxCell this[int nIndex]
        {
            get { return _list[nIndex]; }
        }

        public void Add(GfxCell cell)
        {
            _list.Add(cell);
            Attach(cell);
        }

        public void Insert(int nIndex, GfxCell cell)
        {
            _list.Insert(nIndex, cell);
            Attach(cell);
        }

        public void Remove(GfxCell cell)
        {
            if (_list.Remove(cell))
                Detach(cell);
        }

        public void RemoveAt(int nIndex)
        {
            GfxCell cell = _list[nIndex];
            _list.RemoveAt(nIndex);
            Detach(cell);
        }

        public void Clear()
        {
            foreach (GfxCell cell in _list.ToArray())
                Detach(cell);
            _list.Clear();
        }

        public bool Contains(GfxCell cell)
        {
            return _list.Contains(cell);
        }

        public int IndexOf(GfxCell cell)
        {
            return _list.IndexOf(cell);
        }

        public GfxCell[] ToArray()
        {
            return _list.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator<GfxCell> IEnumerable<GfxCell>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        private void Attach(GfxCell cell)
        {
            if (_owner != null)
                cell.SetParent(_owner);
            else if (_control != null)
                cell.SetControl(_control);
            if (_control != null)
                _control.Invalidate();
            else if (_owner != null && _owner.Control != null)
                _owner.Control.Invalidate();
        }

        private void Detach(GfxCell cell)
        {
            if (_owner != null || _control != null)
            {
                GfxEdControl control = cell.Control;
                cell.SetParent(null);
                cell.SetControl(null);
                if (control != null)
                    control.OnCellRemoved(cell);
            }
        }
    }
}
