/*
 * Stands in as an expression whose members all return fixed values. Its type is the void simple
 * type built in the constructor. Every lookup for a literal, location, signature, variable,
 * breakpoint or position yields null. The error, warning, visitor and attribute-setter members
 * discard their input.
 */
namespace PELTELOR.ElreVia.MemoryTools.View {
	using System;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;

	/// <summary>
	/// For the memory variable
	/// </summary>
	internal class EmptyExpression : IExpression5 {
		private ICompiledType _type;

		public EmptyExpression() {
			// The void type is built once per instance, so Type returns the same object on every
			// read.
			ILanguageModelBuilder5 builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;
			_type = builder.CreateSimpleType(TypeClass.TYPE_VOID);
		}

		#region IExpression5 Members

		public int ScratchOffset {
			get { return 0; }
		}

		#endregion

		#region IExpression4 Members

		public bool IsStatement {
			get { return false; }
		}

		#endregion

		#region IExpression3 Members

		public bool IsLiteral {
			get { return false; }
		}

		public ILiteralValue Literal(IScope scope) {
			return null;
		}

		public IDataLocation DataLocation(IScope scope) {
			return null;
		}

		#endregion

		#region IExpression2 Members

		public ISourcePosition Position {
			get { return null; }
		}

		public IBreakpoint SetBreakpoint(int nOffset, byte bySize) {
			return null;
		}

		public IBreakpoint Breakpoint {
			get { return null; }
		}

		public ICodeGeneratorAttributes CGAttributes {
			get {
				return null;
			}
			// Assigned attributes are dropped, so the getter still returns null afterwards.
			set {

			}
		}

		#endregion

		#region IExprement Members

		public void AddError(string stError) {

		}

		public void AddWarning(string stWarning) {

		}

		public void AcceptVisitor(IExprVisitor visitor) {
			
		}

		#endregion

		#region IExpression Members

		public ICompiledType Type {
			get { return _type; }
		}

		public ISignature GetSignatureEx(IScope scope) {
			return null;
		}

		/// <summary>
		/// Reports the expression as constant for any scope and either value of bAllocatedOK.
		/// </summary>
		public bool IsConstant(IScope scope, bool bAllocatedOK) {
			return true;
		}

		public IVariable GetVariable(IScope scope) {
			return null;
		}

		public ISignature GetSignature(IScope scope) {
			return null;
		}

		public ILiteralValue Literal(IPrecompileScope scope) {
			return null;
		}

		#endregion
	}
}
