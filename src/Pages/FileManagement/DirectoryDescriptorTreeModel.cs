/*
 * Describes one directory node in a tree. Its id, name and parent are fixed when it is built. Its
 * expansion state, child list and concurrency stamp can change afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtetor.Vcp.Domain.Entities;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;

public class DirectoryDescriptorTreeModel : IHasConcurrencyStamp
{
    public Guid? Id { get; }
    public string Name { get; }
    public Guid? ParentId { get; }
    public bool IsExpanded { get; set; }
    /// <summary>
    /// True only when Children has an entry. A new node starts with an empty list, so it reports
    /// false until children are added.
    /// </summary>
    public bool HasChildren => Children.Any();
    public List<DirectoryDescriptorTreeModel> Children { get; set; }
    public List<DirectoryDescriptorTreeModel> DirectoryDescriptorInfos { get; set; }
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Both id and parentId may be null. The node starts collapsed unless expanded is true.
    /// </summary>
    public DirectoryDescriptorTreeModel(Guid? id, string name, Guid? parentId, bool expanded = false)
    {
        Id = id;
        Name = name;
        ParentId = parentId;
        Children = new List<DirectoryDescriptorTreeModel>();
        IsExpanded = expanded;
    }

    public void SetExpanded(bool expanded)
    {
        IsExpanded = expanded;
    }
}
