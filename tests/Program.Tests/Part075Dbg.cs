using System;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;
namespace Program.Tests
{
    public class Part075Dbg
    {
        [Fact]
        public void Dbg()
        {
            var t = new Part075_CAMEditor();
            try { t.DbgRun(); } finally { t.Dispose(); }
        }
    }
}
