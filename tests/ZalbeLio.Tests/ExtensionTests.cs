/*
 * Tests extension helpers for strings, XML serialization, registry copying, cancellation tokens,
 * synchronization contexts and lists of weak references.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;
using ZalbeLio.Extensions;

namespace ZalbeLio.Tests
{
	public class Sample
	{
		public string Name { get; set; }
		public int Count { get; set; }
	}

	public class ExtensionTests
	{
		[Fact]
		public void TitleCaseAndReplaceAll()
		{
			// Without an argument ToTitleCase behaves like TitleCase.First, upper-casing the first
			// letter and lower-casing the rest.
			Assert.Equal("Hello world", "hello WORLD".ToTitleCase());
			Assert.Equal("Hello world", "hello WORLD".ToTitleCase(TitleCase.First));
			Assert.Equal("Hello World", "hello WORLD".ToTitleCase(TitleCase.All));
			Assert.Equal("a__b_c", "a--b-c".ReplaceAll("-", "_"));
			// Each "ab" in "ab-ab-abb" becomes "_", leaving the trailing "b".
			Assert.Equal("_-_-_b", "ab-ab-abb".ReplaceAll("ab", "_"));
			Assert.Equal("aXb", "aXb".ReplaceAll("x", "_"));
			Assert.Equal(new[] { "a_b", "A_B" }, new[] { "axb", "AXB" }.ReplaceAll("x", "_"));
			// With containsRegEx the pattern is a regular expression, so each letter or digit
			// becomes "x".
			Assert.Equal("xxxxx", "a1b22".ReplaceAll("[a-z0-9]", "x", containsRegEx: true));
		}

		[Fact]
		public void XmlSerializeAndDeserializeWithOneSerializerAType()
		{
			var element = SerializationExtensions.Serialize(new Sample { Name = "n", Count = 3 });

			// The root element takes the type's name, properties become child elements in
			// declaration order, and no XML declaration is written.
			Assert.Equal("<Sample><Name>n</Name><Count>3</Count></Sample>", element.ToString(SaveOptions.DisableFormatting));
			var copy = SerializationExtensions.Deserialize<Sample>(element);
			Assert.Equal("n", copy.Name);
			Assert.Equal(3, copy.Count);
			// The factory returns the same serializer instance for a type every time.
			Assert.Same(XmlSerializerFactory.GetSerializerFor(typeof(Sample)), XmlSerializerFactory.GetSerializerFor(typeof(Sample)));
			// An element with another root name gives null rather than an exception.
			Assert.Null(SerializationExtensions.Deserialize<Sample>(new XElement("Other")));
		}

		[Fact]
		public void RegistryKeyIsCopiedWithValuesAndSubkeys()
		{
			// The keys live under the current user's hive, and the finally block removes the whole
			// tree, with false meaning no exception if it is already gone.
			const string root = @"Software\ZalbeLioTests";
			try
			{
				using (var source = Registry.CurrentUser.CreateSubKey(root + @"\Source"))
				using (var child = source.CreateSubKey("Child"))
				using (var target = Registry.CurrentUser.CreateSubKey(root + @"\Target"))
				{
					source.SetValue("Text", "t");
					source.SetValue("Number", 7, RegistryValueKind.DWord);
					child.SetValue("Deep", new[] { "a", "b" });

					// CopyTo copies values with their kinds and recurses into subkeys, as the
					// DWord kind and the nested string array show.
					source.CopyTo(target);

					Assert.Equal("t", target.GetValue("Text"));
					Assert.Equal(RegistryValueKind.DWord, target.GetValueKind("Number"));
					using (var copied = target.OpenSubKey("Child"))
					{
						Assert.Equal(new[] { "a", "b" }, (string[])copied.GetValue("Deep"));
					}
				}
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(root, false);
			}
		}

		[Fact]
		public async Task TaskEndsOnCancellationAndFunctionsRunOnAContext()
		{
			using (var cancellation = new CancellationTokenSource())
			{
				var whenCanceled = cancellation.Token.WhenCanceled();
				Assert.False(whenCanceled.IsCompleted);
				cancellation.Cancel();
				await whenCanceled;
			}

			var context = new SynchronizationContext();
			// SendAsync runs the async function through the context and returns its result, and an
			// exception thrown by the function reaches the caller through the task.
			Assert.Equal(5, await context.SendAsync(async () => { await Task.Yield(); return 5; }));
			await Assert.ThrowsAsync<InvalidOperationException>(() => context.SendAsync<int>(() => throw new InvalidOperationException()));
		}

		[Fact]
		public void WeakReferencesAreReadAndAddedForTheirTypeOnly()
		{
			var list = new List<WeakReference<string>>();
			var text = "text";
			list.Add<string>(text);
			// 42 is not a string, so Add<string> leaves the list unchanged rather than throwing.
			list.Add<string>(42);

			Assert.Single(list);
			// GetValue returns the target while it is alive, and the literal "text" is interned,
			// so it is never collected.
			Assert.Same(text, list[0].GetValue());
		}
	}
}
