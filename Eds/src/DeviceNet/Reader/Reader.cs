/*
 * Turns EDS text into a DnEds model. Two lexers share one input state behind a
 * TokenStreamSelector, so either can continue from the current position. The parser builds an AST,
 * AstToEds fills the model from it, and FixAstToEds then links enum entries to parameters.
 */
using Eds;
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using antlr;
using ControlsBase;
using antlr.collections;


namespace Eds.DeviceNet.Reader {
	public class Reader {
		public Reader() {
		}

		public DnEds Read(string fileName, IMessageWindow messageWindow) {
			// Reads the whole file using DnEds.Encoding; the finally block closes the reader even
			// if parsing throws.
			StreamReader reader = new StreamReader(fileName, DnEds.Encoding);
			try {
				return Read(reader.ReadToEnd(), fileName, messageWindow);
			} finally {
				reader.Close();
			}
		}
		public DnEds Read(string edsContents, string fileName, IMessageWindow messageWindow) {
			TokenStreamSelector selector = new TokenStreamSelector();

			MyAST ast;
			StringReader stringReader = new StringReader(edsContents);
			EdsReaderLexer lexer = new EdsReaderLexer(stringReader);
			// A tab size of 1 makes reported columns count characters.
			lexer.setTabSize(1);
			// Built on the main lexer's input state so that switching streams continues at the
			// same character.
			FieldLexer fieldLexer = new FieldLexer(lexer.getInputState());
			fieldLexer.setTabSize(1);
			selector.addInputStream(lexer, "EdsReaderLexer");
			selector.addInputStream(fieldLexer, "FieldLexer");
			// Tokens start from the main lexer.
			selector.select(lexer);
			lexer.fileName = fileName;
			lexer.MessageWindow = messageWindow;
			fieldLexer.fileName = fileName;
			fieldLexer.MessageWindow = messageWindow; 

			using (EdsParser parser = new EdsParser(selector)) {
				parser.selector = selector;
				parser.fileName = fileName;
				parser.MessageWindow = messageWindow; 

				parser.file();
				ast = (MyAST)parser.getAST();
			}
			// A parse that yields no tree is reported as NullReferenceException.
			if (ast==null) {
				throw new NullReferenceException();
			}

			DnEds eds = new DnEds(ast);


			AstToEds astToEds = new AstToEds();
			astToEds.fileName = fileName;
			astToEds.MessageWindow = messageWindow;
			astToEds.eds_file(ast, eds);
			// Fix pointer in eds
			new FixAstToEds(eds).MatchParamEnum();

			return eds;
		}
	}
}
