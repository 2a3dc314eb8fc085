/*
 * Identity and audit fields shared by every element; both dates are nullable, so either may be
 * absent.
 */
using System;
public interface IElement
{
	string Id { get; }

	string Name { get; }

	string Type { get; }

	string CreatorId { get; }

	DateTime? CreationDate { get; }

	DateTime? LastUpdateDate { get; }
}
