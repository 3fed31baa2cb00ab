/*
 * Tests the online expression interpreter against an application that is logged in. Each test adds
 * a GVL with a and b, commits it, then logs in with a script that writes 3 and 4 to the device. It
 * then parses an expression through the system instance. Dispose logs out, removes the gateway and
 * disposes the project.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 126, the online expression interpreter (system instance): an expression of an application
    /// logged in on the stand-in device is written with the values that the device holds.
    /// </summary>
    public class Part126_OnlineExpressionInterpreter : IDisposable
    {
        private readonly LanguageObjectProject _p = new LanguageObjectProject();
        /// <summary>
        /// Null until LoginWithValues runs. Dispose removes a gateway only if one was set.
        /// </summary>
        private IGateway _gateway;

        public void Dispose()
        {
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_p.Application);
            // Logout is called only when the application is still logged in.
            if (application.IsLoggedIn)
                application.Logout();
            if (_gateway != null)
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            _p.Dispose();
        }

        private static IOnlineExpressionInterpreter2 Interpreter
        {
            // Fetched from the instance factory on each access, by the full name of the base
            // interface, then cast to the version-2 interface.
            get { return (IOnlineExpressionInterpreter2)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineExpressionInterpreter).FullName); }
        }

        /// <summary>A GVL with a and b (DINT), logged in with a = 3 and b = 4 written on the device.</summary>
        private void LoginWithValues()
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, _p.Application, Guid.NewGuid(), factory.Create(), "GVL", -1);
            // ObjectCreated gets the Guid returned by AddObject, after the object is in the
            // project.
            factory.ObjectCreated(_p.Project.Handle, gvl);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
            ((ITextVarDeclObject)((IGVLObject)mo.Object).Interface).TextDocument.Text = "VAR_GLOBAL\r\n\ta : DINT;\r\n\tb : DINT;\r\nEND_VAR";
            // The declarations are committed before the login, so the logged-in application has a
            // and b.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _gateway = Part061_Breakpoints.Login(_p,
                "app.set_prepared_value('GVL.a', '3')\n" +
                "app.set_prepared_value('GVL.b', '4')\n" +
                "app.write_prepared_values()\n");
        }

        /// <summary>Monitors the expression until its values are read (at most 5 s).</summary>
        private static void WaitForValues(IOnlineExpression expression)
        {
            expression.ResumeMonitoring();
            Stopwatch watch = Stopwatch.StartNew();
            // DoEvents pumps the message loop so monitoring updates can arrive. The loop ends on
            // GOOD or after 5000 ms and does not fail on timeout; the asserts that follow show it.
            while (expression.State != VarRefState.GOOD && watch.ElapsedMilliseconds < 5000)
                Application.DoEvents();
        }

        [Fact]
        public void ASumOfTheLoggedInApplicationIsWrittenWithTheDevicesValues()
        {
            LoginWithValues();

            OnlineExpressionException ex;
            IOnlineExpression expression = Interpreter.Parse(_p.Application, "a+b", TypeClass.DInt, null, out ex);
            Assert.Null(ex);
            WaitForValues(expression);

            // The expression is rendered with the device values in place, and the value is 3 + 4 =
            // 7 as a DINT.
            Assert.Equal("(DINT#3 + DINT#4)", expression.ToString());
            Assert.Equal(7, expression.Value);
            Assert.Equal(TypeClass.DInt, expression.ResultingType);
            expression.Release();
        }

        [Fact]
        public void AnUndeclaredNameGivesTheCompilersMessage()
        {
            LoginWithValues();

            OnlineExpressionException ex;
            // For an undeclared name Parse returns null and puts the compiler's message in ex.
            Assert.Null(Interpreter.Parse(_p.Application, "a+c", TypeClass.DInt, null, out ex));
            Assert.Equal("Identifier 'c' not defined", ex.Message);
        }
    }
}
