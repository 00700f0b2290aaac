/*
 * Tests UniDynArray's extract, count, replace, insert and delete rules on arrays built from the
 * mark characters the session reports, so each expected string uses the same FM, VM and SM as the
 * array. Each test opens its own session from the shared server fixture, and Dispose closes it.
 */
using System;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class DynArrayTests : IDisposable
	{
		private readonly UniSession m_Session;
		private readonly string FM, VM, SM;

		public DynArrayTests(ServerFixture server)
		{
			m_Session = server.Open();
			FM = m_Session.GetMarkCharacter(1).ToString();
			VM = m_Session.GetMarkCharacter(2).ToString();
			SM = m_Session.GetMarkCharacter(3).ToString();
		}

		public void Dispose()
		{
			UniObjects.CloseSession(m_Session);
		}

		private UniDynArray Sample()
		{
			// Three fields: "a"; then "b" and "c"+SM+"d" as two values of field 2, the second
			// split into subvalues "c" and "d"; then "e".
			return m_Session.CreateUniDynArray("a" + FM + "b" + VM + "c" + SM + "d" + FM + "e");
		}

		[Fact]
		public void ExtractCountAndLength()
		{
			UniDynArray array = Sample();
			Assert.Equal("b" + VM + "c" + SM + "d", array.Extract(2).ToString());
			Assert.Equal("c" + SM + "d", array.Extract(2, 2).ToString());
			Assert.Equal("d", array.Extract(2, 2, 2).ToString());
			Assert.Equal("", array.Extract(9).ToString());
			// Count gives the number of field marks (2), while Dcount gives the fields they
			// delimit (3).
			Assert.Equal(2, array.Count());
			Assert.Equal(3, array.Dcount());
			Assert.Equal(2, array.Dcount(2));
			Assert.Equal(3, array.Length(2, 2));
			Assert.Equal(0, m_Session.CreateUniDynArray("").Count());
			Assert.Equal(0, m_Session.CreateUniDynArray("").Dcount());
			Assert.Equal("", m_Session.CreateUniDynArray("").Extract(0, 1).ToString());
			// Field 2 is empty and counts 0, as does field 7, which is past the end; field 3,
			// "q"+VM, counts two values.
			UniDynArray gaps = m_Session.CreateUniDynArray("p" + FM + FM + "q" + VM);
			Assert.Equal(0, gaps.Dcount(2));
			Assert.Equal(0, gaps.Dcount(7));
			Assert.Equal(2, gaps.Dcount(3));
			Assert.Equal(0, gaps.Dcount(3, 2));
			Assert.Equal(Sample().ToString(), m_Session.ByteArrayToUniCodeString(Sample().ToByteArray()));
			byte[] fm = m_Session.UniCodeStringToByteArray(FM);
			// Bytes ending in only the first one or two bytes of the field mark's encoding still
			// give one field.
			Assert.Equal(1, new UniDynArray(m_Session, new byte[] { (byte)'a', fm[0] }).Dcount());
			Assert.Equal(1, new UniDynArray(m_Session, new byte[] { (byte)'a', fm[0], fm[1] }).Dcount());
		}

		[Fact]
		public void ReplaceAndInsertPastTheEndPadWithMarks()
		{
			UniDynArray array = Sample();
			array.Replace(5, "z");
			// Replacing field 5 of a three-field array adds an empty field 4 before "z".
			Assert.Equal("a" + FM + "b" + VM + "c" + SM + "d" + FM + "e" + FM + FM + "z", array.ToString());
			array = Sample();
			array.Replace(1, 3, "y");
			Assert.Equal("a" + VM + VM + "y", array.Extract(1).ToString());
			array = Sample();
			array.Insert(2, 1, "new");
			Assert.Equal("new" + VM + "b" + VM + "c" + SM + "d", array.Extract(2).ToString());
			array.Insert(1, "first");
			Assert.Equal("first" + FM + "a", array.Extract(1).ToString() + FM + array.Extract(2).ToString());
			array = m_Session.CreateUniDynArray("p" + FM + FM + FM + "q");
			// Inserting at position -1 into an empty field gives just the new text; inserting into
			// "q" adds "r" after a subvalue mark.
			array.Insert(2, 1, -1, "y");
			array.Insert(3, 1, -1, m_Session.UniCodeStringToByteArray("z"));
			array.Insert(4, 1, -1, "r");
			Assert.Equal("p" + FM + "y" + FM + "z" + FM + "q" + SM + "r", array.ToString());
		}

		[Fact]
		public void DeleteAndRemove()
		{
			UniDynArray array = Sample();
			array.Delete(1);
			Assert.Equal("b" + VM + "c" + SM + "d" + FM + "e", array.ToString());
			array.Delete(1, 2, 1);
			Assert.Equal("b" + VM + "d" + FM + "e", array.ToString());
			UniDynArray removed = array.Remove(2);
			Assert.Equal("e", removed.ToString());
			Assert.Equal("b" + VM + "d", array.ToString());
		}

		[Fact]
		public void ArraysReadFromTheServerKeepTheirMarks()
		{
			UniDynArray path = m_Session.GetAtVariable(UniObjectsTokens.AT_PATH);
			path.Replace(2, "x");
			// An array read from the server splits on the same marks, so replacing field 2 keeps
			// field 1 intact.
			Assert.Equal(path.Extract(1).ToString() + FM + "x", path.ToString());
			Assert.Equal(path.ToString(), m_Session.ByteArrayToUniCodeString(path.ToByteArray()));
		}
	}
}
