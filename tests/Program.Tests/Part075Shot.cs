using System;
using System.Diagnostics;
using Xunit;
namespace Program.Tests
{
    public class Part075Shot
    {
        [Fact]
        public void Shot()
        {
            Part075_CAMEditor t = new Part075_CAMEditor();
            try { t.ShotSetup(); } finally { t.Dispose(); }
        }
    }
}
