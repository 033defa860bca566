/*
 * Interprets 2Script straight from a token list, without building a tree. Load tokenizes the text,
 * recording each token's line and pairing every '{' with its '}'. It then parses all statements
 * once with Evaluate false, so syntax errors surface at load. Execute or ExecuteNow must then set
 * the This scope and rewind, and each Update runs statements from _Position, the cursor every
 * parsing method shares, until the end or a wait. The same recursive-descent methods both check
 * and run, switched by Evaluate. A built-in that sets Wait stops the rest of its statement from
 * taking effect, and Update rewinds to the statement's first token to run it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Microsoft.Xna.Framework;

namespace Wellalor.Game.Script
{
    /// <summary>
    /// One loaded 2Script file and how far it has run. The language: statements end with ';',
    /// `Name = expression;` assigns, `Function(arguments);` calls a built-in, and
    /// `if (expression) { ... } else { ... }` branches (else if chains allowed). Variables are
    /// `Global.Name` (GlobalProperties), `This.Name` (the Properties given to Execute) or a bare
    /// Name (FunctionProperties); an unset one reads as None. Expressions have Int (1), Float
    /// (1.0) and String ("a\n") literals, calls, + - * / on numbers, + on two strings, and
    /// == != &lt; &lt;= &gt; &gt;= giving Int 1 or 0. `//` starts a comment.
    /// </summary>
    public class C2Script
    {
        /// <summary>
        /// Variables shared by every script and saved with the player state.
        /// </summary>
        public static Dictionary<string, C2ScriptVariable> GlobalProperties = new Dictionary<string, C2ScriptVariable>();

        /// <summary>
        /// The script's own variables, also used by blocking built-ins to keep their state
        /// between frames. Execute clears it.
        /// </summary>
        public Dictionary<string, C2ScriptVariable> FunctionProperties = new Dictionary<string, C2ScriptVariable>();

        /// <summary>
        /// The object whose Properties ExecuteNow uses as the This scope; built-ins receive the
        /// whole script, so they can reach it too.
        /// </summary>
        public CGameObject GameObject;

        /// <summary>
        /// Set by a built-in that has not finished; Update then stops and runs the same statement
        /// again next time.
        /// </summary>
        public bool Wait;

        /// <summary>
        /// Every token of the source in order; _Position indexes it, and it is empty after a failed
        /// Load.
        /// </summary>
        private List<CToken> _TokenList = new List<CToken>();
        /// <summary>
        /// Source line of each token, at the same index as in _TokenList, used only for error
        /// messages.
        /// </summary>
        private List<int> _LineList = new List<int>();
        /// <summary>
        /// Maps the token index of each '{' to the index of its matching '}'; skipping a block sets
        /// _Position one past that '}'.
        /// </summary>
        private Dictionary<int, int> _BlockEnd = new Dictionary<int, int>();
        private string _FileName;
        /// <summary>
        /// The dictionary passed to Execute, not a copy, so `This.Name = ...` changes the caller's
        /// properties directly.
        /// </summary>
        private Dictionary<string, C2ScriptVariable> _Properties;
        /// <summary>
        /// Index of the next token to read, shared by the load-time check and by running.
        /// </summary>
        private int _Position;
        private bool _IsRunning;

        public string FileName
        {
            get { return _FileName; }
        }

        public bool IsRunning
        {
            get { return _IsRunning; }
        }

        /// <summary>
        /// Reads and checks the whole source. An error is printed to the console and leaves the
        /// script empty, so running it does nothing.
        /// </summary>
        public void Load(Stream Stream, string FileName)
        {
            _FileName = FileName;
            try
            {
                // Tokenizing first means a lexical error, such as an unclosed string, stops the
                // load before any statement is checked.
                _Tokenize(new StreamReader(Stream).ReadToEnd());
                _Position = 0;
                while (_Position < _TokenList.Count)
                {
                    // Check pass: with Evaluate false no built-in runs and no variable changes,
                    // but any syntax error throws here instead of during play.
                    _Statement(false);
                }
            }
            catch (Exception e)
            {
                Globals.Console.Print("Script \"" + _FileName + "\": " + e.Message, Color.Coral);
                // Clearing both lists keeps them the same length; with no tokens, Update ends the
                // script on its first call.
                _TokenList.Clear();
                _LineList.Clear();
            }
        }

        /// <summary>
        /// Starts the script from its beginning with Properties as its This variables. Update runs it.
        /// </summary>
        public void Execute(Dictionary<string, C2ScriptVariable> Properties)
        {
            _Properties = Properties;
            _Position = 0;
            FunctionProperties.Clear();
            Wait = false;
            _IsRunning = true;
        }

        /// <summary>
        /// Starts the script on its GameObject's Properties and runs it up to its first wait.
        /// </summary>
        public void ExecuteNow()
        {
            // GameObject must be set before this is called, since its Properties become the This
            // scope.
            Execute(GameObject.Properties);
            Update();
        }

        /// <summary>
        /// Runs statements until one waits or the script ends. An error is printed to the console
        /// and stops the script.
        /// </summary>
        public void Update()
        {
            while (_IsRunning)
            {
                // Running past the last token ends the script; an empty or failed script stops at
                // once.
                if (_Position >= _TokenList.Count)
                {
                    _IsRunning = false;
                    return;
                }

                // Start marks the statement's first token, so a waiting statement can be rerun
                // from there.
                int Start = _Position;
                // Cleared before each statement, so only a built-in called in this statement can
                // make it wait.
                Wait = false;
                try
                {
                    _Statement(true);
                }
                catch (Exception e)
                {
                    // _Line reads the position where the error was thrown, so the number is the
                    // offending token's line, which may be later than the statement's start.
                    Globals.Console.Print("Script \"" + _FileName + "\": line " + _Line() + ": " + e.Message, Color.Coral);
                    _IsRunning = false;
                    return;
                }

                if (Wait)
                {
                    // The whole statement, arguments included, is parsed and evaluated again on
                    // the next Update. A blocking built-in is called again each frame until it
                    // stops setting Wait, and an assignment around it happens only on the run
                    // where it finishes.
                    _Position = Start;
                    return;
                }
            }
        }

        /// <summary>
        /// Splits Text into tokens, using a stack to pair braces. Number and string literals get
        /// their C2ScriptVariable built once here, so running never parses them again.
        /// </summary>
        private void _Tokenize(string Text)
        {
            Stack<int> OpenBlocks = new Stack<int>();
            // Lines count from 1 and advance only on '\n'.
            int Line = 1;
            int i = 0;
            while (i < Text.Length)
            {
                char c = Text[i];
                if (c == '\n')
                {
                    Line++;
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // A '//' comment runs to the end of the line; the '\n' itself is left for the line
                // counter.
                if (c == '/' && i + 1 < Text.Length && Text[i + 1] == '/')
                {
                    while (i < Text.Length && Text[i] != '\n') i++;
                    continue;
                }

                CToken Token = new CToken();
                int Start = i;
                // Names start with a letter or '_' and may go on with digits, so `x1` is one name
                // but `1x` is Int 1 followed by the name x.
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < Text.Length && (char.IsLetterOrDigit(Text[i]) || Text[i] == '_')) i++;
                    Token.Type = CToken.EType.Name;
                    Token.Value = Text.Substring(Start, i - Start);
                }
                else if (char.IsDigit(c))
                {
                    while (i < Text.Length && char.IsDigit(Text[i])) i++;
                    // A fraction needs a digit after the dot: `1.5` is one Float token, but `1.`
                    // becomes Int 1 followed by a '.' symbol. There is no sign or exponent; -2 is
                    // unary minus applied to 2.
                    if (i + 1 < Text.Length && Text[i] == '.' && char.IsDigit(Text[i + 1]))
                    {
                        i++;
                        while (i < Text.Length && char.IsDigit(Text[i])) i++;
                        Token.Type = CToken.EType.Float;
                        Token.Value = Text.Substring(Start, i - Start);
                        Token.Variable = new C2ScriptVariable(float.Parse(Token.Value, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Token.Type = CToken.EType.Int;
                        Token.Value = Text.Substring(Start, i - Start);
                        // int.Parse throws on a literal too large for an int, and Load reports
                        // that like a syntax error.
                        Token.Variable = new C2ScriptVariable(int.Parse(Token.Value, CultureInfo.InvariantCulture));
                    }
                }
                else if (c == '"')
                {
                    // \n is a line break; \ before any other character keeps that character.
                    string Value = "";
                    i++;
                    // Stopping at '\n' means a string cannot span lines; the check below then
                    // reports it as not closed.
                    while (i < Text.Length && Text[i] != '"' && Text[i] != '\n')
                    {
                        if (Text[i] == '\\' && i + 1 < Text.Length)
                        {
                            i++;
                            Value += (Text[i] == 'n') ? '\n' : Text[i];
                        }
                        else
                        {
                            Value += Text[i];
                        }
                        i++;
                    }
                    if (i >= Text.Length || Text[i] != '"')
                    {
                        throw new Exception("line " + Line + ": string not closed.");
                    }
                    i++;
                    Token.Type = CToken.EType.String;
                    Token.Value = Value;
                    Token.Variable = new C2ScriptVariable(Value);
                }
                else if (c == '{' || c == '}')
                {
                    i++;
                    Token.Type = CToken.EType.Block;
                    Token.Value = c.ToString();
                    if (c == '{')
                    {
                        // The '{' token's index equals _TokenList.Count because the token is added
                        // after this branch. Each '}' pairs with the innermost open '{': for `{ {
                        // } }` at indices 0 to 3 this gives _BlockEnd[1] = 2 and _BlockEnd[0] = 3.
                        OpenBlocks.Push(_TokenList.Count);
                    }
                    else
                    {
                        if (OpenBlocks.Count == 0)
                        {
                            throw new Exception("line " + Line + ": '}' without '{'.");
                        }
                        _BlockEnd[OpenBlocks.Pop()] = _TokenList.Count;
                    }
                }
                else if (c == ';')
                {
                    i++;
                    Token.Type = CToken.EType.End;
                    Token.Value = ";";
                }
                else if ("=!<>".IndexOf(c) >= 0)
                {
                    // One of = ! < > may take a following '=', so `==` is one token and `a == b;`
                    // never looks like an assignment. A lone '!' is tokenized, but _Primary
                    // rejects it as unexpected.
                    i++;
                    if (i < Text.Length && Text[i] == '=') i++;
                    Token.Type = CToken.EType.Symbol;
                    Token.Value = Text.Substring(Start, i - Start);
                }
                else if ("(),.+-*/".IndexOf(c) >= 0)
                {
                    i++;
                    Token.Type = CToken.EType.Symbol;
                    Token.Value = c.ToString();
                }
                else
                {
                    throw new Exception("line " + Line + ": unexpected character '" + c + "'.");
                }

                _TokenList.Add(Token);
                _LineList.Add(Line);
            }

            // An unmatched '{' is reported at the last line of the file.
            if (OpenBlocks.Count > 0)
            {
                throw new Exception("line " + Line + ": '{' without '}'.");
            }
        }

        private int _Line()
        {
            if (_LineList.Count == 0) return 0;
            // Clamped because errors such as an unexpected end of script are raised with _Position
            // past the last token; the message then gives the last token's line.
            return _LineList[Math.Min(_Position, _LineList.Count - 1)];
        }

        private Exception _SyntaxError(string Message)
        {
            return new Exception("line " + _Line() + ": " + Message);
        }

        /// <summary>
        /// True when the current token is Value (a name, symbol, block or end; never a literal).
        /// </summary>
        private bool _At(string Value)
        {
            return _At(0, Value);
        }

        /// <summary>
        /// Offset lets _Statement look ahead for `Name =` and `Scope.Name =` without moving; past
        /// the end it gives false rather than throwing.
        /// </summary>
        private bool _At(int Offset, string Value)
        {
            int Index = _Position + Offset;
            if (Index >= _TokenList.Count) return false;
            CToken Token = _TokenList[Index];
            // Literals are excluded so a string such as "if" or ";" is never taken for a keyword
            // or symbol.
            return Token.Type != CToken.EType.String && Token.Type != CToken.EType.Int && Token.Type != CToken.EType.Float && Token.Value == Value;
        }

        private void _Expect(string Value)
        {
            if (!_At(Value))
            {
                throw _SyntaxError("expected '" + Value + "'.");
            }
            _Position++;
        }

        private bool _AtName()
        {
            // if and else are kept out so they are never read as variable or function names.
            return _Position < _TokenList.Count && _TokenList[_Position].Type == CToken.EType.Name && !_At("if") && !_At("else");
        }

        /// <summary>
        /// Runs the statement at _Position and moves to the next one to run. With Evaluate false
        /// it only checks the statement (and both branches of an if) and moves past it.
        /// </summary>
        private void _Statement(bool Evaluate)
        {
            // In the check pass _Block consumes each '}' itself, so this branch acts while
            // running, when a taken block reaches its end.
            if (_At("}"))
            {
                // The end of a block that ran: the else branches after it are skipped.
                _Position++;
                while (_At("else"))
                {
                    _Position++;
                    if (_At("if"))
                    {
                        _Position++;
                        _Expect("(");
                        _Expression(false);
                        _Expect(")");
                    }
                    // _Position is on the branch's '{' here. For `if (a) {..} else if (b) {..}
                    // else {..}` with a true, the loop jumps both later branches one after the
                    // other.
                    _Position = _BlockEnd[_Position] + 1;
                }
            }
            else if (_At("if"))
            {
                _Position++;
                _Expect("(");
                // If a call in the condition waits, Condition is null and no branch is chosen
                // below; Update then rewinds to the 'if'.
                C2ScriptVariable Condition = _Expression(Evaluate);
                _Expect(")");
                if (!_At("{"))
                {
                    throw _SyntaxError("expected '{'.");
                }

                // The check pass parses both branches, and an `else if` recurses, so every branch
                // of a chain is checked at load.
                if (!Evaluate)
                {
                    _Block();
                    if (_At("else"))
                    {
                        _Position++;
                        if (_At("if")) _Statement(false);
                        else _Block();
                    }
                }
                else if (!Wait)
                {
                    // A nonzero number is true; a String or None condition takes the else path.
                    if (Condition.GetValueBool())
                    {
                        // Steps past '{' into the block; its '}' later skips any else branches.
                        _Position++;
                    }
                    else
                    {
                        // _BlockEnd gives the '}' of the untaken block, and one past it is the
                        // token after the block.
                        _Position = _BlockEnd[_Position] + 1;
                        if (_At("else"))
                        {
                            // Into the else block; an "else if" is left to run as the next statement.
                            _Position++;
                            if (_At("{")) _Position++;
                        }
                    }
                }
            }
            else
            {
                // An assignment is `Name = ...`, or `Scope.Name = ...` with '=' at offset 3
                // (Scope, '.', Name, '='). Anything else, such as `F(1);` or `a == b;`, is an
                // expression statement.
                if (_AtName() && (_At(1, "=") || (_At(1, ".") && _At(3, "="))))
                {
                    string Key;
                    // _Variable moves past the variable, and an unknown scope throws even in the
                    // check pass, so it surfaces at Load.
                    Dictionary<string, C2ScriptVariable> Scope = _Variable(out Key);
                    _Expect("=");
                    C2ScriptVariable Value = _Expression(Evaluate);
                    _Expect(";");
                    if (Evaluate && !Wait)
                    {
                        // Stores a copy: literals yield the token's own cached variable and reads
                        // yield the stored object, so without a copy two variables, or a variable
                        // and a literal, would share one object.
                        Scope[Key] = new C2ScriptVariable(Value);
                    }
                }
                else
                {
                    // The value is thrown away; such statements run for their calls.
                    _Expression(Evaluate);
                    _Expect(";");
                }
            }
        }

        /// <summary>
        /// Used only in the check pass: checks every statement up to the matching '}' and steps
        /// past it, with nested ifs recursing through _Statement.
        /// </summary>
        private void _Block()
        {
            _Expect("{");
            while (!_At("}"))
            {
                _Statement(false);
            }
            _Position++;
        }

        /// <summary>
        /// Reads Global.Name, This.Name or Name and returns the dictionary that holds it.
        /// </summary>
        private Dictionary<string, C2ScriptVariable> _Variable(out string Key)
        {
            // Callers have checked _AtName, so this token is a name.
            string First = _TokenList[_Position].Value;
            _Position++;
            // A bare name lives in FunctionProperties, which Execute clears, so it lasts for one
            // run of the script.
            if (!_At("."))
            {
                Key = First;
                return FunctionProperties;
            }

            _Position++;
            if (!_AtName())
            {
                throw _SyntaxError("expected a variable name after '" + First + ".'.");
            }
            Key = _TokenList[_Position].Value;
            _Position++;
            if (First == "Global") return GlobalProperties;
            else if (First == "This") return _Properties;
            else throw _SyntaxError("unknown scope '" + First + "', expected Global or This.");
        }

        /// <summary>
        /// Reads an expression and, when Evaluate is true and no call has set Wait, returns its
        /// value (null otherwise).
        /// </summary>
        private C2ScriptVariable _Expression(bool Evaluate)
        {
            C2ScriptVariable Left = _Sum(Evaluate);
            // Only one comparison is read, so in `a < b < c` the second '<' is left over and the
            // caller's _Expect fails. Comparison binds looser than + and -, so `1 + 1 == 2` is Int
            // 1.
            if (_At("==") || _At("!=") || _At("<") || _At("<=") || _At(">") || _At(">="))
            {
                string Operator = _TokenList[_Position].Value;
                _Position++;
                C2ScriptVariable Right = _Sum(Evaluate);
                // After a wait the operands may be null, so no operator is applied and Left is
                // passed back as it is; the statement will be rerun.
                if (Evaluate && !Wait)
                {
                    Left = _Compare(Operator, Left, Right);
                }
            }
            return Left;
        }

        private C2ScriptVariable _Sum(bool Evaluate)
        {
            C2ScriptVariable Left = _Product(Evaluate);
            // Left-associative: `10 - 3 - 2` is (10 - 3) - 2 = 5.
            while (_At("+") || _At("-"))
            {
                string Operator = _TokenList[_Position].Value;
                _Position++;
                C2ScriptVariable Right = _Product(Evaluate);
                if (Evaluate && !Wait)
                {
                    Left = _Arithmetic(Operator, Left, Right);
                }
            }
            return Left;
        }

        private C2ScriptVariable _Product(bool Evaluate)
        {
            C2ScriptVariable Left = _Unary(Evaluate);
            // Binds tighter than + and -, so `2 + 3 * 4` is 14.
            while (_At("*") || _At("/"))
            {
                string Operator = _TokenList[_Position].Value;
                _Position++;
                C2ScriptVariable Right = _Unary(Evaluate);
                if (Evaluate && !Wait)
                {
                    Left = _Arithmetic(Operator, Left, Right);
                }
            }
            return Left;
        }

        private C2ScriptVariable _Unary(bool Evaluate)
        {
            // Minus may repeat, so `--2` is 2.
            if (_At("-"))
            {
                _Position++;
                C2ScriptVariable Value = _Unary(Evaluate);
                if (Evaluate && !Wait)
                {
                    // 0 - x keeps the type of x.
                    return _Arithmetic("-", new C2ScriptVariable(0), Value);
                }
                return null;
            }
            return _Primary(Evaluate);
        }

        private C2ScriptVariable _Primary(bool Evaluate)
        {
            if (_Position >= _TokenList.Count)
            {
                throw _SyntaxError("unexpected end of script.");
            }

            CToken Token = _TokenList[_Position];
            if (Token.Type == CToken.EType.Int || Token.Type == CToken.EType.Float || Token.Type == CToken.EType.String)
            {
                _Position++;
                // Returns the token's own variable, which every evaluation of this literal shares;
                // assignment copies it before storing.
                return Token.Variable;
            }
            if (_At("("))
            {
                _Position++;
                C2ScriptVariable Value = _Expression(Evaluate);
                _Expect(")");
                return Value;
            }
            if (!_AtName())
            {
                throw _SyntaxError("unexpected '" + Token.Value + "'.");
            }

            if (_At(1, "("))
            {
                return _Call(Evaluate);
            }

            string Key;
            Dictionary<string, C2ScriptVariable> Scope = _Variable(out Key);
            // The check pass does no lookup, so scopes need not exist at load.
            if (!Evaluate)
            {
                return null;
            }
            C2ScriptVariable Variable;
            // The stored object itself is returned, not a copy.
            if (Scope.TryGetValue(Key, out Variable))
            {
                return Variable;
            }
            // An unset variable reads as a fresh None: false as a condition, an error in
            // arithmetic, and equal to another None with ==.
            return new C2ScriptVariable();
        }

        /// <summary>
        /// Calls a built-in with its arguments packed in one List variable. No return value
        /// becomes a None variable.
        /// </summary>
        private C2ScriptVariable _Call(bool Evaluate)
        {
            string Name = _TokenList[_Position].Value;
            // Skips the name and its '('.
            _Position += 2;

            C2ScriptVariable Arguments = new C2ScriptVariable();
            Arguments.Type = C2ScriptVariable.EType.List;
            Arguments.ValueList = new List<C2ScriptVariable>();
            // Empty parentheses give an empty list. Arguments are evaluated left to right, and
            // once one waits, later calls in the list return null without running.
            if (!_At(")"))
            {
                Arguments.ValueList.Add(_Expression(Evaluate));
                while (_At(","))
                {
                    _Position++;
                    Arguments.ValueList.Add(_Expression(Evaluate));
                }
            }
            _Expect(")");

            // The name is not looked up in the check pass, so an unknown function is reported only
            // when the call runs.
            if (!Evaluate || Wait)
            {
                return null;
            }
            if (!C2ScriptFunctions.FunctionDictionary.ContainsKey(Name))
            {
                throw new Exception("unknown function '" + Name + "'.");
            }
            // The built-in receives this script, so it can set Wait and keep state in
            // FunctionProperties.
            C2ScriptVariable Result = C2ScriptFunctions.CallFunction(this, Name, Arguments);
            if (Result == null)
            {
                return new C2ScriptVariable();
            }
            return Result;
        }

        private C2ScriptVariable _Arithmetic(string Operator, C2ScriptVariable Left, C2ScriptVariable Right)
        {
            // Only + joins strings: `"a" + "b"` is "ab", while "a" + 1 or "a" - "b" throws, and
            // Update reports it and stops the script.
            if (Operator == "+" && Left.Type == C2ScriptVariable.EType.String && Right.Type == C2ScriptVariable.EType.String)
            {
                return new C2ScriptVariable(Left.ValueString + Right.ValueString);
            }
            if (!Left.IsValueFloat() || !Right.IsValueFloat())
            {
                throw new Exception("cannot apply '" + Operator + "' to " + Left.Type + " and " + Right.Type + ".");
            }

            // Two Ints stay Int: 7 / 2 is 3 and -7 / 2 is -3 (truncation toward zero). Dividing by
            // Int 0 throws DivideByZeroException, which Update catches.
            if (Left.Type == C2ScriptVariable.EType.Int && Right.Type == C2ScriptVariable.EType.Int)
            {
                int A = Left.ValueInt;
                int B = Right.ValueInt;
                if (Operator == "+") return new C2ScriptVariable(A + B);
                else if (Operator == "-") return new C2ScriptVariable(A - B);
                else if (Operator == "*") return new C2ScriptVariable(A * B);
                else return new C2ScriptVariable(A / B);
            }

            // Any Float operand makes the result Float, so 7 / 2.0 is 3.5; float division by zero
            // gives infinity or NaN instead of throwing.
            float X = Left.GetValueFloat();
            float Y = Right.GetValueFloat();
            if (Operator == "+") return new C2ScriptVariable(X + Y);
            else if (Operator == "-") return new C2ScriptVariable(X - Y);
            else if (Operator == "*") return new C2ScriptVariable(X * Y);
            else return new C2ScriptVariable(X / Y);
        }

        /// <summary>
        /// Numbers compare by value and strings in ordinal order; == and != also compare other
        /// types (equal only when the types match and hold the same object).
        /// </summary>
        private C2ScriptVariable _Compare(string Operator, C2ScriptVariable Left, C2ScriptVariable Right)
        {
            int Order;
            // Two Ints compare exactly; a mixed pair goes through float, so 1 == 1.0 gives 1.
            if (Left.Type == C2ScriptVariable.EType.Int && Right.Type == C2ScriptVariable.EType.Int)
            {
                Order = Left.ValueInt.CompareTo(Right.ValueInt);
            }
            else if (Left.IsValueFloat() && Right.IsValueFloat())
            {
                Order = Left.GetValueFloat().CompareTo(Right.GetValueFloat());
            }
            else if (Left.Type == C2ScriptVariable.EType.String && Right.Type == C2ScriptVariable.EType.String)
            {
                // Ordinal order compares character codes, so "B" < "a" is 1.
                Order = string.CompareOrdinal(Left.ValueString, Right.ValueString);
            }
            else if (Operator == "==" || Operator == "!=")
            {
                // Two None values are equal because both hold null references. An Int and a String
                // are simply unequal under == and !=, while the ordering operators throw.
                bool Same = Left.Type == Right.Type && Left.ValueObject == Right.ValueObject && Left.ValueList == Right.ValueList;
                Order = Same ? 0 : 1;
            }
            else
            {
                throw new Exception("cannot compare " + Left.Type + " and " + Right.Type + " with '" + Operator + "'.");
            }

            bool Result;
            if (Operator == "==") Result = Order == 0;
            else if (Operator == "!=") Result = Order != 0;
            else if (Operator == "<") Result = Order < 0;
            else if (Operator == "<=") Result = Order <= 0;
            else if (Operator == ">") Result = Order > 0;
            else Result = Order >= 0;
            // Truth is Int 1 or 0, so a result works both as a condition and in arithmetic: `(a >
            // b) + (c > d)` counts the true comparisons.
            return new C2ScriptVariable(Result ? 1 : 0);
        }
    }
}
