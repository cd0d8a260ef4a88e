/*
 * Parses tab-separated text into a tree of named branches and reads values back by slash-separated
 * path. Each line is a path of non-empty fields followed by a value. A line's leading empty fields
 * take the fields at the same positions in the line before it, so rows can share a prefix. The
 * constructor builds the tree once. GetValue, GetValueAsInt and GetValueAsFloat walk the tree by
 * path and return the first value stored under the final branch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ObveRio.Creator
{
	public class SpreadsheetIni
	{
		/// <summary>
		/// A branch has a child list and a value leaf has none. Value holds either the branch name
		/// or the leaf text, and GetNode matches children of both kinds by it.
		/// </summary>
		private class Node
		{
			public bool IsBranch
			{
				get { return Nodes != null; }
			}

			public string Value
			{
				get;
				private set;
			}

			private List<Node> Nodes
			{
				get;
				set;
			}

			public string AsString
			{
				get { return Value; }
			}

			public int AsInt
			{
				get { return int.Parse(Value); }
			}

			public float AsFloat
			{
				// Invariant culture makes "1.5" parse the same on every locale, while AsInt uses
				// int.Parse's default culture.
				get { return float.Parse(Value, CultureInfo.InvariantCulture); }
			}

			private Node()
			{
			}

			public void AddValue(string value)
			{
				Nodes.Add(CreateValue(value));
			}

			public void AddBranch(string branchName)
			{
				Nodes.Add(CreateBranch(branchName));
			}

			public Node GetNode(string nodeName)
			{
				return Nodes.FirstOrDefault(node => node.Value == nodeName);
			}

			/// <summary>
			/// Returns only the first child, or null if that child is a branch, so repeated values
			/// on one path read back as the earliest one.
			/// </summary>
			public Node GetValue()
			{
				var node = Nodes[0];
				if(node.IsBranch)
				{
					return null;
				}

				return node;
			}

			public static Node CreateBranch(string branchName)
			{
				Node node = new Node
				{
					Nodes = new List<Node>(),
					Value = branchName
				};
				return node;
			}

			public static Node CreateValue(string value)
			{
				Node node = new Node
				{
					Nodes = null,
					Value = value
				};
				return node;
			}

			public void ToLog(int indent)
			{
				Debug.Log(new string(' ', indent * 4) + ToString());

				indent++;

				if(IsBranch)
				{
					Nodes.ForEach(node =>
						{
							node.ToLog(indent);
						});
				}
			}

			public override string ToString()
			{
				if(IsBranch)
				{
					return "[" + Value + "]";
				}

				return ":" + Value;
			}
		}

		private Node rootNode;

		public SpreadsheetIni(string spreadsheetText, string fieldSeparator = "\t", string lineSeparator = "\n")
		{
			rootNode = Node.CreateBranch("Root");
			
			var headerFields = (string[])null;
			// Blank lines are dropped. With the default separator, a trailing carriage return from
			// Windows line endings is removed later by Trim.
			var lines = spreadsheetText.Split(new string[]{ lineSeparator }, StringSplitOptions.RemoveEmptyEntries);
			var fieldSeparatorList = new string[]{ fieldSeparator };
			foreach(var line in lines)
			{
				var fields = line.Split(fieldSeparatorList, StringSplitOptions.None);
				for(var i = 0; i < fields.Length; i++)
				{
					fields[i] = fields[i].Trim();
				}

				if(headerFields == null)
				{
					//This is the first line, so store what we find
					headerFields = fields;
				}
				else
				{
					//Look for changes in the scope and we will take note
					var canChangeScope = false;
					// Example: after the fields Player, Speed, 5, the line with fields empty,
					// Jump, 3 becomes Player, Jump, 3. Filling stops at the first non-empty field.
					for(int i = 0; i < fields.Length; i++)
					{
						if(!canChangeScope)
						{
							if(fields[i] == string.Empty)
							{
								fields[i] = headerFields[i];
							}
							else
							{
								canChangeScope = true;
							}
						}
					}

					headerFields = fields;
				}

				// For Player, Jump, 3 there are three non-empty fields, so lineLength is 2: two
				// path fields, and the value at index 2. A line needs at least one path field and
				// a value.
				var lineLength = fields.Where(field => field != string.Empty).Count() - 1 /*The length without the value*/;
				if(lineLength < 1)
				{
					throw new Exception("Invalid syntax at line: '" + line + "'.");
				}
				var currentNode = rootNode;

				//Populate the structure
				for(var i = 0; i <= lineLength - 1; i++)
				{
					if(fields[i] != string.Empty)
					{
						var node = currentNode.GetNode(fields[i]);
						if(node == null)
						{
							currentNode.AddBranch(fields[i]);
							currentNode = currentNode.GetNode(fields[i]);
						}
						else
						{
							currentNode = node;
						}
					}
				}

				currentNode.AddValue(fields[lineLength]);
			}
		}

		/// <summary>
		/// Gets a node by the specified path.
		/// </summary>
		/// <returns>The node.</returns>
		/// <param name="path">Path.</param>
		private Node GetNode(string path)
		{
			var nodeNames = path.Split('/');

			Node currentNode = rootNode;
			foreach(var name in nodeNames)
			{
				currentNode = currentNode.GetNode(name);
				if(currentNode == null)
				{
					throw new Exception("The path '" + path + "' was not found.");
				}
			}

			return currentNode;
		}

		public string GetValue(string path)
		{
			return GetNode(path).GetValue().Value;
		}

		public int GetValueAsInt(string path)
		{
			return GetNode(path).GetValue().AsInt;
		}

		public float GetValueAsFloat(string path)
		{
			return GetNode(path).GetValue().AsFloat;
		}

		private void ToLog()
		{
			rootNode.ToLog(0);
		}
	}
}
