/*
 * Parser front end that allows only one live instance: constructing a second one before Dispose
 * throws. It installs the node factory and the MyAST node class, so getAST can cast its result,
 * and it resets the shared comment state before parsing.
 */
using System;
using antlr;

namespace Eds.DeviceNet.Reader {
	public class EdsParser : EdsReaderParser, IDisposable {

		private static bool bSingleInstance = false;

		public EdsParser(TokenStream lexer)
			: base(lexer) {
			if (bSingleInstance)
				throw new System.Exception("Only one Parser can be operated at a Time");

			EdsAstFactory factory = new EdsAstFactory();
			EdsReaderParser.initializeASTFactory(factory);
			setASTFactory(factory);
			setASTNodeClass(typeof(MyAST).FullName);

			bSingleInstance = true;

			CommentManager.Init();
		}

		public MyAST getAST() {
			return (MyAST)base.getAST();
		}

		public void Dispose() {
			bSingleInstance = false;
			disposed = true;
			GC.SuppressFinalize(this);
		}

		private bool disposed = false;
	}
}
