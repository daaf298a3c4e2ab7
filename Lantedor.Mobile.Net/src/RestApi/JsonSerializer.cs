/*
 * Builds JSON text by hand in one StringBuilder as callers open nodes, add elements and close
 * them. A stack of open nodes tells each call whether it is inside an object or an array. Every
 * element and closing line is written with a trailing comma, and each closer removes the comma
 * just before it, so the last member has none. The first root node also opens the outer object.
 * ToString later inserts an rsp object with an ok or fail status just after that first brace and
 * closes the outer object. Calls must nest: each Begin needs its matching End, in reverse order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Lantedor.Mobile.Net.RestApi
{
	internal class JsonSerializer : ICustomSerializer
	{
		#region Constants
		internal const char NodeStartingChar = '{';
		internal const char NodeEndingChar = '}';
		internal const char ArrayStartingChar = '[';
		internal const char ArrayEndingChar = ']';
		/// <summary>
		/// Writes "name": followed by the second argument. Arrays pass an empty string and put [ on
		/// the next line; objects pass {.
		/// </summary>
		internal const string BeginNodeFormat = @"""{0}"": {1}";
		/// <summary>
		/// Key, formatted value, then the separator, which a later closer may strip.
		/// </summary>
		internal const string ElementFormat = @"""{0}"":{1}{2}";
		internal const char ElementSeperatorChar = ',';
		#endregion

		#region Private fields
		private readonly StringBuilder m_stringBuilder;
		/// <summary>
		/// Open nodes, innermost on top. An empty stack means nothing is open yet, so the next
		/// BeginNode becomes the root.
		/// </summary>
		private readonly Stack<Node> m_nodes = new Stack<Node>();
		/// <summary>
		/// Set once ToString has added the rsp header, so repeated ToString calls return the same
		/// text without a second header.
		/// </summary>
		private bool m_rspHeaderAdded;
		private readonly bool m_rspStatusSuccess;
		#endregion

		#region Structures
		private struct Node
		{
			public string Name { get; private set; }
			public bool IsArrayNode { get; private set; }

			/// <summary>
			/// Chaining to this() zero-initialises the struct first, which the compiler requires
			/// under earlier language rules before auto-property setters can run in a struct
			/// constructor.
			/// </summary>
			public Node(string name, bool isArrayNode)
				: this()
			{
				Name = name;
				IsArrayNode = isArrayNode;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// capacity only sizes the builder's initial buffer. rspStatusSuccess decides whether
		/// ToString writes the rsp status as ok or fail.
		/// </summary>
		public JsonSerializer( int capacity, bool rspStatusSuccess )
		{
			m_stringBuilder = new StringBuilder( capacity );
			m_rspStatusSuccess = rspStatusSuccess;
		}
		#endregion

		#region ICustomSerializer Members

		public string ContentType
		{
			get
			{
				return "application/jsonrequest";
			}
		}

		/// <summary>
		/// The name is stored as given, and BeginNode later compares it with the escaped name it
		/// receives. Only child nodes with this same name may then be opened inside.
		/// </summary>
		public void BeginArrayNode( string nodeName )
		{
			if ( String.IsNullOrEmpty( nodeName ) )
				throw new ArgumentNullException( "nodeName" );

			m_stringBuilder.AppendLine( string.Format( CultureInfo.InvariantCulture, BeginNodeFormat, nodeName, string.Empty ) );
			m_stringBuilder.AppendLine( ArrayStartingChar.ToString( CultureInfo.InvariantCulture ) );

			m_nodes.Push( new Node( nodeName, true ) );
		}

		public void EndArrayNode()
		{
			if ( m_nodes.Count == 0 )
				throw new InvalidOperationException( @"No existing array node to end!" );

			if ( !m_nodes.Peek().IsArrayNode )
				throw new InvalidOperationException( @"Nonarray node must be closed first!" );

            // Each element or closing line ends with a separator followed by the newline that
            // AppendLine adds, so the separator sits just before that newline and is dropped here
            // before the array closes.
            if (m_stringBuilder[m_stringBuilder.Length - 1 - Environment.NewLine.Length] == ElementSeperatorChar)
            {
                //We need to remove the last ',' we have put
                m_stringBuilder.Remove(m_stringBuilder.Length - 1 - Environment.NewLine.Length, 1);
            }

            // Writing ], lets the array count as a finished member of its parent object, whose own
            // closer may strip that comma.
            m_stringBuilder.AppendLine(ArrayEndingChar.ToString(CultureInfo.InvariantCulture) + ElementSeperatorChar);

			m_nodes.Pop();
		}

		public void BeginNode( string nodeName )
		{
			if ( String.IsNullOrEmpty( nodeName ) )
				throw new ArgumentNullException( "nodeName" );

			// Escaping happens before the array-name comparison below, so a name holding quotes or
			// backslashes will not match an array name stored unescaped.
			nodeName = Escape( nodeName );
			if ( m_nodes.Count == 0 )
			{
				// this has to be the root node
				m_stringBuilder.Append( NodeStartingChar );
				BeginStandardNode( nodeName );
			}
			else
			{
				Node node = m_nodes.Peek();
				if ( node.IsArrayNode )
				{
					if ( node.Name != nodeName )
						throw new InvalidOperationException(
							@"Can only begin nodes with the same name as array node if parent node is an array node." );
					m_nodes.Push( new Node( nodeName, false ) );
					m_stringBuilder.AppendLine( NodeStartingChar.ToString( CultureInfo.InvariantCulture ) );
				}
				else
					BeginStandardNode( nodeName );
			}
		}

		public void AddAttribute( string key, object value )
		{
			// JSON has no attributes, so an attribute is written exactly like an element of the
			// current object.
			AddElement( key, value ); //We allow to return the boolean value instead
		}

		public void AddElement( string key, object value )
		{
			if ( String.IsNullOrEmpty( key ) )
				throw new ArgumentNullException( "key" );

			if ( value == null )
				throw new ArgumentNullException("value");

			if ( m_nodes.Count == 0 )
				throw new InvalidOperationException( @"No nodes to add attribute/element to!" );

			Node currentNode = m_nodes.Peek();
			if ( currentNode.IsArrayNode )
				throw new InvalidOperationException( @"Cannot add attributes/elements to parent array nodes!!" );

			// Example: key "total" with value 1 gives the line "total":1, and the comma stays
			// until a closer removes it if nothing follows.
			m_stringBuilder.AppendLine( string.Format( CultureInfo.InvariantCulture, ElementFormat, key, GetFormattedValue( value ), ElementSeperatorChar ) );
		}

		public void EndNode()
		{
			if ( m_nodes.Count == 0 )
				throw new InvalidOperationException( @"No existing node to end!" );

			Node currentNode = m_nodes.Peek();
			if ( currentNode.IsArrayNode )
				throw new InvalidOperationException( @"Array node must be closed first!" );

			m_nodes.Pop();

			// The parent is an array, so this anonymous item closes with }, and another item may
			// follow.
			if ( m_nodes.Count > 0 && m_nodes.Peek().IsArrayNode )
			{
			    // With a two-character newline, a builder ending in a,\r\n has length 4, so index
			    // 4 - 1 - 2 = 1 holds the comma.
			    if (m_stringBuilder[m_stringBuilder.Length - 1 - Environment.NewLine.Length] == ElementSeperatorChar)
			    {
			        //We need to remove the last ',' we have put
			        m_stringBuilder.Remove(m_stringBuilder.Length - 1 - Environment.NewLine.Length, 1);
			    }

			    m_stringBuilder.AppendLine(NodeEndingChar.ToString(CultureInfo.InvariantCulture) + ElementSeperatorChar);
			}
			else
			{
                // A nested object under an object ends with },. The root ends with }}, closing
                // both itself and the outer { written in BeginNode.
                if (m_stringBuilder[m_stringBuilder.Length - 1 - Environment.NewLine.Length] == ElementSeperatorChar)
                {
                    //We need to remove the last ',' we have put
                    m_stringBuilder.Remove(m_stringBuilder.Length - 1 - Environment.NewLine.Length, 1);
                }

				m_stringBuilder.AppendLine(NodeEndingChar.ToString() + (m_nodes.Count > 0 ? ElementSeperatorChar : NodeEndingChar));
			}
		}

		/// <summary>
		/// Index 1 is just past the outer { written by the root BeginNode. The rsp object is opened
		/// there with its status and wraps everything after it. The root's closing }} has already
		/// closed both the root and rsp, so the appended } closes the outer object.
		/// </summary>
		public override string ToString()
		{
			if ( !m_rspHeaderAdded )
			{
				if ( m_stringBuilder.Length > 0 )
				{
					m_stringBuilder.Insert( 1,
											string.Format( CultureInfo.InvariantCulture, BeginNodeFormat, "rsp", NodeStartingChar ) +
											Environment.NewLine + string.Format( CultureInfo.InvariantCulture,
																				 ElementFormat,
																				 "status",
																				 @"""" + ( m_rspStatusSuccess ? "ok" : "fail" ) +
																				 "\"",
																				 ElementSeperatorChar ) +
											Environment.NewLine );
					m_stringBuilder.AppendLine( NodeEndingChar.ToString( CultureInfo.InvariantCulture ) );
				}
				else
				{
					// With nothing written yet, rsp itself becomes the root, giving an object
					// whose only member is rsp with its status.
					BeginNode( "rsp" );
					AddElement( "status", m_rspStatusSuccess ? "ok" : "fail" );
					EndNode();
				}
				m_rspHeaderAdded = true;
			}
			return m_stringBuilder.ToString();
		}
		#endregion

		#region Private members
		private static string GetFormattedValue( object value )
		{
			// Guids are written quoted as 32 hex digits without hyphens (format N).
			if ( value is Guid )
			{
				return string.Format( CultureInfo.InvariantCulture, "\"{0}\"", ( (Guid)value ).ToString( "N" ) );
			}

			string stringValue = value as string;
			if ( stringValue == null )
			{
				// Values that are not strings are written without quotes in the invariant culture;
				// a bool comes out as true or false and a DateTime as a quoted sortable string, as
				// the XML replies write it (2020-01-02T03:04:05).
				if ( value is bool )
					return (bool)value ? "true" : "false";
				if ( value is DateTime )
					return string.Format( CultureInfo.InvariantCulture, "\"{0}\"", ( (DateTime)value ).ToString( "s", CultureInfo.InvariantCulture ) );
				// Other types use the invariant culture, so 1.5 stays 1.5 rather than 1,5 under a
				// culture with a decimal comma.
				return Convert.ToString( value, CultureInfo.InvariantCulture );
			}

			// Escape secure character in JSON response by adding '\' in front of them.
			// e.g	-	" is replaced by \"
			//			\ is replaced by \\
			return string.Format( CultureInfo.InvariantCulture, @"""{0}""", Escape( stringValue ) );
		}

		/// <summary>
		/// Writes "name": { and pushes an object node. It is used for the root and for any node
		/// whose parent is an object.
		/// </summary>
		private void BeginStandardNode( string nodeName )
		{
			m_stringBuilder.AppendLine( string.Format( CultureInfo.InvariantCulture, BeginNodeFormat, nodeName, NodeStartingChar ) );
			m_nodes.Push( new Node( nodeName, false ) );
		}

		private static string Escape( string value )
		{
			string escaped = value
				.Replace( @"\", @"\\" )
				.Replace( @"""", @"\""" );
			StringBuilder builder = new StringBuilder( escaped.Length );
			foreach ( char c in escaped )
			{
				if ( c < ' ' )
					builder.Append( "\\u" ).Append( ( (int)c ).ToString( "x4", CultureInfo.InvariantCulture ) );
				else
					builder.Append( c );
			}
			return builder.ToString();
		}
		#endregion
	}
}
