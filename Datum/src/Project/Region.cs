/*
 * Reads regions and their markets from a project XML document into lists of test-condition
 * entries. Each Region element at the fixed path yields one Region, and the elements under its
 * Markets child become its markets.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welsaro.Datum.Utils;

namespace Datum.Project
{
	public class Region : TestConditionInfo
	{
		public List<TestConditionInfo> Markets = new List<TestConditionInfo>();

		public Region(int id, string name) : base(id, name)
		{
		}

		public static List<Region> GetRegions(XmlNode doc)
		{
			const string regionsPath = "DocumentElement/Projects/Project/TestConditions/Regions/Region";
			List<Region> regions = new List<Region>();

			try
			{
				//get all the region nodes
				XmlNodeList regionNodes = doc.SelectNodes(regionsPath);

				//loop through all the regions and save them in our list
				foreach (XmlNode node in regionNodes)
				{
					XmlElement regionElement = (XmlElement) node;
					Region region = new Region(Convert.ToInt32(regionElement.GetAttribute("Id")), regionElement.GetAttribute("Name"));

					foreach (XmlNode child in node.ChildNodes)
					{
						if (child.NodeType == XmlNodeType.Element && child.LocalName == "Markets")
						{
							// Every child of Markets is cast to XmlElement, so a comment or text
							// node there throws and ends the whole read.
							foreach (XmlElement marketElement in child.ChildNodes)
							{
								region.Markets.Add(new TestConditionInfo(Convert.ToInt32(marketElement.GetAttribute("Id")), marketElement.GetAttribute("Name")));
							}
						}
					}

					regions.Add(region);
				}
			}
			catch (Exception exp)
			{
				DebugConsole.WriteLine(typeof(Region), LogLevel.Error, "GetRegions()-Exception: " + exp);
				// Any failure, including a non-numeric Id, is logged and rethrown as a
				// ProjectException carrying the path and message, so no partial list is returned.
				throw new ProjectException(string.Format("Processing Test Condition {0}:{1}", regionsPath, exp.Message));
			}

			return regions;
		}
	}
}
