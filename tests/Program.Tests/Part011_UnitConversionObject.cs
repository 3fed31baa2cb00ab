using System;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls;
using PELTELOR.ElreVia.UnitConversionObject;
using Xunit;

namespace Program.Tests
{
    // Part 011 UnitConversionObject (with the conversion types of part 049): a unit conversion
    // object under an Application and the structured language model that the compiler builds of it.
    public class Part011_UnitConversionObject : IDisposable
    {
        public static readonly Guid UnitConversionFactory = new Guid("{3017336F-46C2-4D41-B1B6-6D15D5EC4C1E}");
        static readonly Guid OffsetAndFactorFactory = new Guid("{5E5CCBE6-FCC9-45B8-A3B8-292606D1AB3D}");

        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>A unit conversion object with one conversion "Temp" of factor and offset.</summary>
        Guid AddConversion(string stFactor, string stOffset, ConversionCondition condition = ConversionCondition.ConditionNone, string stCondition = "")
        {
            Guid guid = _p.Add(UnitConversionFactory, _p.Application, "Units");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, guid);
            IUnitConversionObject obj = (IUnitConversionObject)mo.Object;
            TypeOffsetAndFactorObject type = (TypeOffsetAndFactorObject)((IConversionTypeFactory)ComponentManager.Singleton.CreateInstance(OffsetAndFactorFactory)).CreateConversionType();
            type.Factor = stFactor;
            type.Offset = stOffset;
            obj.AddConversion(obj.CreateConversion("Temp", type, type.TypeSettingsInfo(), condition, stCondition));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return guid;
        }

        static string Build(IMetaObject mo, out StructuredLanguageModelBuilder builder)
        {
            builder = (StructuredLanguageModelBuilder)((ILanguageModelManager16)SystemInstances.LanguageModelMgr).CreateLanguageModelBuilder();
            return ((IStructuredLanguageModelProvider)mo.Object).GetStructuredLanguageModel(builder).ToString();
        }

        [Fact]
        public void BuiltLanguageModelConvertsWithFactorAndOffsetAndReversesIt()
        {
            Guid guid = AddConversion("2", "5");

            StructuredLanguageModelBuilder builder;
            string stModel = Build(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, guid), out builder);

            Assert.Contains("FUNCTION_BLOCK Temp_Impl IMPLEMENTS UC.IUnitConversion", stModel);
            Assert.Contains("Convert := (rValue * 2) + 5;", stModel);
            Assert.Contains("Reverse := (rValue - 5) / 2;", stModel);
            Assert.Empty(builder.Messages);
        }

        [Fact]
        public void AddObjectOffersUnitConversionUnderAnApplicationAndItsConversionIsKeptAfterReopening()
        {
            Assert.Contains("Unit Conversion...", _p.AddObjectEntries(_p.Application));

            AddConversion("2", "5");
            _p.Reopen();

            IUnitConversionObject obj = (IUnitConversionObject)SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, _p.Child(_p.Application, "Units")).Object;
            TypeOffsetAndFactorObject type = (TypeOffsetAndFactorObject)obj.GetConversion("Temp").ConversionType;
            Assert.Equal("2", type.Factor);
            Assert.Equal("5", type.Offset);
        }

        [Fact]
        public void ACallOfTheConversionBuilds_AFactorThatIsNoNumberIsReported()
        {
            Guid units = AddConversion("1.8", "32");
            Guid prg = _p.AddPou("P", "PROGRAM P\nVAR\n\trC, rF : REAL;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, prg);
            ((PELTELOR.ElreVia.STObject.ISTImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation).TextDocument.Text = "rF := Units.Temp.Convert(rC);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.True(SystemInstances.LanguageModelMgr.Compile(_p.Application), string.Join("; ", (SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application) ?? new PELTELOR.ElreVia.Core.Messages.IMessage[0]).Select(m => m.Text)));

            mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, units);
            ((TypeOffsetAndFactorObject)((IUnitConversionObject)mo.Object).GetConversion("Temp").ConversionType).Factor = "abc";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.False(SystemInstances.LanguageModelMgr.Compile(_p.Application));
            Assert.Contains(SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application), m => m.Text.Contains("abc"));
        }

        [Fact]
        public void ALanguageConditionOfSeparatorsOnlyIsReportedAsMissing()
        {
            Guid guid = AddConversion("2", "5", ConversionCondition.ConditionByLanguage, ",;");

            StructuredLanguageModelBuilder builder;
            string stModel = Build(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, guid), out builder);

            Assert.Contains("Convert := (rValue * 2) + 5;", stModel);
            Assert.Equal(new[] { "The condition value is missing or incomplete." }, builder.Messages.Select(m => m.Text));
        }

        [Fact]
        public void AVariableConditionWithOneSideKeepsTheOffsetMessageAndWarnsOnce()
        {
            Guid guid = AddConversion("2", string.Empty, ConversionCondition.ConditionByVariable, "bOn==");

            StructuredLanguageModelBuilder builder;
            Build(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, guid), out builder);

            Assert.Equal(new[] { "The condition value is missing or incomplete.", "The factor and the offset must both be given." },
                builder.Messages.Select(m => m.Text).OrderBy(st => st));
        }

        [Fact]
        public void AnEmptyOffsetGivesItsMessageAtTheOffset()
        {
            Guid guid = AddConversion("2", string.Empty);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, guid);

            StructuredLanguageModelBuilder builder;
            string stModel = Build(mo, out builder);

            Assert.Contains("Convert := rValue * 2;", stModel);
            StructuredLanguageModelBuilder.CompilerMessage message = builder.Messages.Single();
            Assert.Equal("The factor and the offset must both be given.", message.Text);
            Assert.Equal("Conversion: Temp, Setting: Offset", ((PELTELOR.ElreVia.UnitConversionObject.UnitConversionObject)mo.Object).GetPositionText(message.Position));
        }
    }
}
