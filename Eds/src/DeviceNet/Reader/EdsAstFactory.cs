/*
 * An ANTLR AST factory whose three create overloads pass straight through to ASTFactory, so nodes
 * come out exactly as the base factory builds them.
 */
using Eds.DeviceNet.Reader;
using antlr;
using antlr.collections;

namespace Eds.DeviceNet.Reader
{
	internal class EdsAstFactory : ASTFactory
	{
		public override AST create(int type, string txt, string ASTNodeTypeName)
		{
			return base.create(type, txt, ASTNodeTypeName);
		}

		public override AST create(int type, string txt)
		{
			return base.create(type, txt);
		}

		public override AST create(Token tok)
		{
			return base.create(tok);
		}
	}
}
